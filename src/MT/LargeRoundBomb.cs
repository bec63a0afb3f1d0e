/*
 * Runs a two-bomb combo as a widening round blast. Both tiles are destroyed, and after 0.1 game
 * seconds the rings of SEQUENCE are destroyed in turn, with a 0.05-second step passed to
 * DestroyTileSequential. Setup stores both cells and sets the state machine to Execute.
 * OnBeforeExecute marks both cells and locks cells from SEQUENCE.
 */
using System.Collections;
using Melvezo;

namespace MT
{
	public class LargeRoundBomb : Bomb
	{
		PointI		other;
		/// <summary>
		/// Offsets from Cell, grouped by ring. Index 0 is Cell itself and index 1 its eight
		/// neighbours. Then come rings of 12, 16 and 20 cells that reach 2, 3 and 4 cells out along
		/// the axes and skip the square corners, so the blast is rounded. For example, ring 2 holds
		/// (2,1) but not (2,2), which comes in ring 3.
		/// </summary>
		static readonly PointI[][] SEQUENCE = new PointI[][]
		{
			new PointI[] { new PointI(  0,  0 ), },
			new PointI[] { PointI.Top, PointI.Right, PointI.Bottom, PointI.Left,
				new PointI( -1, -1 ), new PointI(  1, -1 ), new PointI(  1,  1 ), new PointI( -1,  1 ), },
			new PointI[] { new PointI( -1, -2 ), new PointI(  0, -2 ), new PointI(  1, -2 ),
				new PointI(  2, -1 ), new PointI(  2,  0 ), new PointI(  2,  1 ),
				new PointI(  1,  2 ), new PointI(  0,  2 ), new PointI( -1,  2 ),
				new PointI( -2,  1 ), new PointI( -2,  0 ), new PointI( -2, -1 ), },
			new PointI[] { new PointI( -1, -3 ), new PointI(  0, -3 ), new PointI(  1, -3 ),
				new PointI(  2, -2 ), new PointI(  3, -1 ), new PointI(  3,  0 ),
				new PointI(  3,  1 ), new PointI(  2,  2 ), new PointI(  1,  3 ),
				new PointI(  0,  3 ), new PointI( -1,  3 ), new PointI( -2,  2 ),
				new PointI( -3,  1 ), new PointI( -3,  0 ), new PointI( -3, -1 ),
				new PointI( -2, -2 ), },
			new PointI[] { new PointI( -1, -4 ), new PointI(  0, -4 ), new PointI(  1, -4 ),
				new PointI(  2, -3 ), new PointI(  3, -2 ), new PointI(  4, -1 ),
				new PointI(  4,  0 ), new PointI(  4,  1 ), new PointI(  3,  2 ),
				new PointI(  2,  3 ), new PointI(  1,  4 ), new PointI(  0,  4 ),
				new PointI( -1,  4 ), new PointI( -2,  3 ), new PointI( -3,  2 ),
				new PointI( -4,  1 ), new PointI( -4,  0 ), new PointI( -4, -1 ),
				new PointI( -3, -2 ), new PointI( -2, -3 ), },
		};

		public bool					Setup( PointI cell, PointI otherCell )
		{
			BeginSetup();
			Cell = cell;
			other = otherCell;
			Fsm.Setup( this, State.Execute );
			return EndSetup();
		}
		protected override void		OnBeforeExecute()
		{
			AddDestroyableUsedBomb( Cell );
			AddDestroyableUsedBomb( other );
			LockSequenceCells( SEQUENCE, 2 );
		}
		protected override IEnumerator	OnExecuting()
		{
			DestroyTile( Cell, Tile.DestroyAnimation.Fade, false, false );
			DestroyTile( other, Tile.DestroyAnimation.Focus, Cell );
			yield return WaitFor.GameSeconds( 0.1f );
			// The nested sequential destroy is awaited, so execution lasts until that sequence
			// finishes.
			yield return DestroyTileSequential( SEQUENCE, 4, 1, Tile.DestroyAnimation.Fade, false, true, 0.05f, false );
		}
		protected override void		Despawn()
		{
			Bomb<LargeRoundBomb>.Despawn( this );
		}
	}
}
