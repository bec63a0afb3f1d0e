/*
 * Defines a round bomb that destroys rings of cells around Cell, and a dye-bottle variant that
 * differs only in its hit effect and its size. RoundBomb.Setup sets the default sound and effect.
 * OnBeforeExecute marks Cell and locks cells from SEQUENCE. OnExecuting reports a stained tile,
 * waits on Cell, flashes, destroys the rings in turn, then plays the effect, sound and haptic. A
 * bomb tile left with a positive level is re-armed as a timer bomb.
 */
using System.Collections;
using Melvezo;
using UnityEngine;

namespace MT
{
	public class DyeBottleBomb : RoundBomb
	{
		public override bool			Setup( PointI cell )
		{
			// base.Setup runs first, so the two assignments below replace the defaults it sets.
			base.Setup( cell );
			BombEffect = "FX/Prefab/Fx_paint_hit_01";
			BombEffectSize = 2.7f;
			return true;
		}
		protected override void		Despawn()
		{
			Bomb<DyeBottleBomb>.Despawn( this );
		}
	}
	public class RoundBomb : Bomb
	{
		protected string		BombEffect { get; set; }
		protected float			BombEffectSize { get; set; }
		/// <summary>
		/// Rings of offsets from Cell: Cell, its eight neighbours, then 12 and 16 cells reaching 2
		/// and 3 out with the square corners skipped, which gives a rounded blast. LargeRoundBomb
		/// uses these same four rings plus a fifth.
		/// </summary>
		public static readonly PointI[][] SEQUENCE = new PointI[][]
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
		};
		public virtual bool			Setup( PointI cell )
		{
			BeginSetup();
			Cell = cell;
			SetBoomSound( "BombExplosion" );
			BombEffect = "FX/Prefab/Fx_bomb_02";
			BombEffectSize = 2f;
			Fsm.Setup( this, State.Execute );
			return EndSetup();
		}
		protected override void		OnBeforeExecute()
		{
			AddDestroyableUsedBomb( Cell );
			LockSequenceCells( SEQUENCE, 2 );
		}
		protected override IEnumerator	OnExecuting()
		{
			// Fetched before the sequence runs; the level check further down reads this same
			// object.
			var tile = Grid.GetTile( Cell, false ) as BombTile;
			if( tile != null && tile.IsStained )
			{
				new Dye.Stained()
				{
					Bomb = this,
				}.Dispatch();
			}
			yield return Wait( Cell );
			new FlashTileLight().Setup( new FlashTileLight.Option()
			{
				Position = Cell.ToVector2(),
				Color = new Color( 1f, 0.75f, 0.2f, 1f ),
				Range = new RangeI( 3, 5 ),
				LifeTime = 1f,
				Delay = 0.05f,
				Intensity = 1.9f,
			} );
			yield return DestroyTileSequential( SEQUENCE, 3, 1, Tile.DestroyAnimation.Fade, false, true, 0.05f, false );
			FXPlayer.PlayOneShot( BombEffect, Coordinates.CellToWorld( Cell ), 1.5f, 0f, BombEffectSize );
			NotifyBursted();
			PlayBoomSound();
			TriggerBoomHaptic();

			// A tile whose level stays above zero gets its sprite refreshed and a timer from the
			// stage's round-bomb wait time. A tile at level 0 skips this step.
			if( tile != null && 0 < tile.Level )
			{
				tile.UpdateSprite();
				TriggerTimerBomb( tile, Model.StageOptions.RoundBombWaitTime );
			}
			// Looks up the cell again and, if a bomb tile sits there now, waits an extra 0.3 game
			// seconds.
			if( Grid.GetTile( Cell, false ) is BombTile )
			{
				yield return WaitFor.GameSeconds( 0.3f );
			}
		}
		protected override void		Despawn()
		{
			Bomb<RoundBomb>.Despawn( this );
		}
	}
}
