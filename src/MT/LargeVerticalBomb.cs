/*
 * Runs a two-bomb combo that clears three columns. Both cells are marked and locked, and the sound
 * and haptic fire at once in OnBeforeExecute. OnExecuting destroys both tiles and locks the 3x3
 * block around Cell. It then waits 0.5 game seconds, dispatches upward and downward straight
 * spawns from the cell left of Cell, Cell itself and the cell to its right, and waits another 0.5
 * seconds.
 */
using System.Collections;
using Melvezo;

namespace MT
{
	public class LargeVerticalBomb : Bomb
	{
		PointI						other;
		BombSpawner.SpawnStraight	spawnStraightMsg	= new BombSpawner.SpawnStraight();

		public bool					Setup( PointI cell, PointI otherCell )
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
			// Each column starts its spawns on the column cell itself, not on a diagonal
			// neighbour.
			spawnStraightMsg.Dispatch( this, Cell.NextLeft, PointI.Top, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell.NextLeft, PointI.Bottom, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell, PointI.Top, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell, PointI.Bottom, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell.NextRight, PointI.Top, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell.NextRight, PointI.Bottom, DeployOrderAtStart );
			yield return WaitFor.GameSeconds( 0.5f );
		}
		protected override void		Despawn()
		{
			Bomb<LargeVerticalBomb>.Despawn( this );
		}
	}
}
