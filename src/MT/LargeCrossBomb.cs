/*
 * Runs a two-bomb combo: the other tile is destroyed toward Cell, Cell explodes, its eight
 * neighbours fade, and straight spawns go out along three rows and then three columns around Cell.
 * Setup stores both cells and sets the state machine to Execute. OnBeforeExecute marks and locks
 * both cells. OnExecuting spaces the stages with game-time waits that add up to 1.5 seconds (0.3 +
 * 0.2 + 0.08 + 0.42 + 0.5). When either tile had a level above 1, the tile at Cell is kept as a
 * round bomb and given a timer at the end.
 */
using System.Collections;
using Melvezo;

namespace MT
{
	public class LargeCrossBomb : Bomb
	{
		PointI							other;
		BombSpawner.SpawnStraight		spawnStraightMsg	= new BombSpawner.SpawnStraight();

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
		}

		protected override IEnumerator	OnExecuting()
		{
			var myTile		= Grid.GetTile( Cell, false ) as BombTile;
			var otherTile	= Grid.GetTile( other, false ) as BombTile;
			// Read before any destroy or level change. For example, myTile at level 2 and
			// otherTile at level 1 gives true, so the tile at Cell survives as a round bomb
			// further down.
			bool bombRemain	= ( myTile != null && 1 < myTile.Level ) || ( otherTile != null && 1 < otherTile.Level );
			if( otherTile != null )
			{
				otherTile.SetLevel( 1 );
			}
			DestroyTile( other, Tile.DestroyAnimation.Focus, Cell, false, false, true );
			yield return WaitFor.GameSeconds( 0.3f );
			if( bombRemain && myTile != null && myTile.BombType != BombType.Round )
			{
				myTile.UpdateBombType( BombType.Round );
				myTile.AddLevel( 1 );
			}
			DestroyTile( Cell, Tile.DestroyAnimation.Bomb, false, false );
			// Locks the 3x3 block centred on Cell, Cell included.
			for( int i = -1 ; i < 2 ; i++ )
				for( int j = -1 ; j < 2 ; j++ )
				{
					Lock( Cell + new PointI( i, j ) );
				}
			yield return WaitFor.GameSeconds( 0.2f );

			PlayBoomSound();
			TriggerBoomHaptic();
			// Each of three rows (above, through and below Cell) gets a leftward spawn from its
			// left-side neighbour and a rightward spawn from its right-side neighbour.
			spawnStraightMsg.Dispatch( this, Cell.NextLT, PointI.Left, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell.NextRT, PointI.Right, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell.NextLeft, PointI.Left, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell.NextRight, PointI.Right, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell.NextLB, PointI.Left, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell.NextRB, PointI.Right, DeployOrderAtStart );
			yield return WaitFor.GameSeconds( 0.08f );
			if( bombRemain && myTile != null )
			{
				myTile.UpdateSprite();
				myTile.CheckFx();
			}
			for( int i = -1 ; i < 2 ; i++ )
			{
				for( int j = -1 ; j < 2 ; j++ )
				{
					if( i == 0 && j == 0 ) continue;
					DestroyTile( Cell + new PointI( i, j ), Tile.DestroyAnimation.Fade, false, false );
				}
			}
			yield return WaitFor.GameSeconds( 0.42f );

			TriggerBoomHaptic();
			// Second wave: each of three columns (left, centre, right) gets an upward spawn from
			// its top-row neighbour and a downward spawn from its bottom-row neighbour.
			spawnStraightMsg.Dispatch( this, Cell.NextLT, PointI.Top, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell.NextLB, PointI.Bottom, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell.NextTop, PointI.Top, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell.NextBottom, PointI.Bottom, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell.NextRT, PointI.Top, DeployOrderAtStart );
			spawnStraightMsg.Dispatch( this, Cell.NextRB, PointI.Bottom, DeployOrderAtStart );
			if( bombRemain && myTile != null )
			{
				// Runs only when the level check at the start passed, and uses the stage's
				// round-rocket combo wait time.
				TriggerTimerBomb( myTile, Model.StageOptions.RoundRocketComboWaitTime );
			}

			yield return WaitFor.GameSeconds( 0.50f );
		}
		protected override void		Despawn()
		{
			Bomb<LargeCrossBomb>.Despawn( this );
		}
	}
}
