/*
 * Runs a two-bomb combo that clears three rows. Both cells are marked and locked, and the sound
 * and haptic fire at once in OnBeforeExecute. OnExecuting destroys both tiles and locks the 3x3
 * block around Cell. It then waits 0.5 game seconds, dispatches left and right straight spawns
 * from the cell above Cell, Cell itself and the cell below, and waits another 0.5 seconds.
 */
using System.Collections;
using Melvezo;

namespace MT
{
	public class LargeHorizontalBomb : Bomb
	{
		PointI						other;
		BombSpawner.SpawnStraight	spawnStraightMsg	= new BombSpawner.SpawnStraight();

		public bool			Setup( PointI cell, PointI otherCell )
		{
			BeginSetup();
			Cell = cell;
			other = otherCell;
			SetBoomSound( "LineBombCombo" );
			Fsm.Setup( this, State.Execute );
			return EndSetup();
		}

		protected override void		OnBeforeExecute()
		{
			AddDestroyableUsedBomb( Cell );
			AddDestroyableUsedBomb( other );
			Lock( Cell );
			Lock( other );
			PlayBoomSound();
			TriggerBoomHaptic();
		}

		protected override IEnumerator	OnExecuting()
		{
			DestroyTile( Cell, Tile.DestroyAnimation.Fade, false, false );
			DestroyTile( other, Tile.DestroyAnimation.Focus, Cell );
			for( int i = -1 ; i < 2 ; i++ )
				for( int j = -1 ; j < 2 ; j++ )
				{
					Lock( Cell + new PointI( i, j ) );
				}
			yield return WaitFor.GameSeconds( 0.5f );
			NotifyBursted();
			// Spawns start on the row cells themselves, not on diagonal neighbours as in the cross
			// combo.
			spawnStraightMsg.Dispatch( this, Cell.NextTop, PointI.Left, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell.NextTop, PointI.Right, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell, PointI.Left, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell, PointI.Right, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell.NextBottom, PointI.Left, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell.NextBottom, PointI.Right, DeployOrderAtStart );
			yield return WaitFor.GameSeconds( 0.5f );
		}
		protected override void		Despawn()
		{
			Bomb<LargeHorizontalBomb>.Despawn( this );
		}
	}
}
