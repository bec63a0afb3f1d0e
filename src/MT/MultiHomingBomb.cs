/*
 * Runs a two-bomb butterfly combo. Both tiles are destroyed, and after 0.5 game seconds a
 * butterfly effect, boom sound, haptic and a blue tile flash start. The two rings in SEQUENCE
 * around Cell are then destroyed in turn, and three angled butterfly spawns go out from Cell.
 * Setup stores both cells and sets the boom sound. OnBeforeExecute marks both cells but locks only
 * Cell.
 */
using System.Collections;
using Melvezo;
using UnityEngine;

namespace MT
{
	public class MultiHomingBomb : Bomb
	{
		/// <summary>
		/// Offsets from Cell: first the eight neighbours, then twelve cells two out with the square
		/// corners skipped. Cell itself is not listed; it is destroyed directly at the start of
		/// OnExecuting.
		/// </summary>
		public static readonly PointI[][] SEQUENCE = new PointI[][]
		{
			new PointI[] { PointI.Top, PointI.Right, PointI.Bottom, PointI.Left,
				new PointI( -1, -1 ), new PointI(  1, -1 ), new PointI(  1,  1 ), new PointI( -1,  1 ), },
			new PointI[] { new PointI( -1, -2 ), new PointI(  0, -2 ), new PointI(  1, -2 ),
				new PointI(  2, -1 ), new PointI(  2,  0 ), new PointI(  2,  1 ),
				new PointI(  1,  2 ), new PointI(  0,  2 ), new PointI( -1,  2 ),
				new PointI( -2,  1 ), new PointI( -2,  0 ), new PointI( -2, -1 ), },
		};
		[Injection]
		Judge						judge;
		PointI						other;
		BombSpawner.SpawnAngledButterfly	spawnAngledButterflyMsg	= new BombSpawner.SpawnAngledButterfly();

		public bool					Setup( PointI cell, PointI otherCell )
		{
			BeginSetup();
			Cell = cell;
			other = otherCell;
			SetBoomSound( "ButterflyCombo" );
			Fsm.Setup( this, State.Execute );
			return EndSetup();
		}
		protected override void		OnBeforeExecute()
		{
			AddDestroyableUsedBomb( Cell );
			AddDestroyableUsedBomb( other );
			Lock( Cell );
		}
		protected override IEnumerator	OnExecuting()
		{
			DestroyTile( Cell, Tile.DestroyAnimation.Fade, false, false );
			DestroyTile( other, Tile.DestroyAnimation.Focus, Cell );
			yield return WaitFor.GameSeconds( 0.50f );
			FXPlayer	fx = FXPlayer.PlayOneShot( "FX/Prefab/Fx_butterfly_butterfly_01", Coordinates.CellToWorld( Cell ), 10f, 0f, 1.2f );
			if( fx != null )
			{
				fx.Rotate( -90f, Vector3.right );
			}
			PlayBoomSound();
			TriggerBoomHaptic();
			NotifyBursted();
			new FlashTileLight().Setup( new FlashTileLight.Option()
			{
				Position = Cell.ToVector2(),
				Color = new Color( 0.2f, 0.75f, 1f, 1f ),
				Range = new RangeI( 2, 5 ),
				LifeTime = 0.8f,
				Delay = 0.05f,
				Intensity = 0.9f,
			} );
			yield return DestroyTileSequential( SEQUENCE, 1, 1, Tile.DestroyAnimation.Fade, false, false, 0.05f, false );
			// Random start angle in radians. Each of the three spawns turns a further 2.092301, so
			// a start of 0.5 gives 0.5, 2.592 and 4.685.
			float	angle = Random.Range( 0f, Mathf.PI * 2f );
			for( int i = 0 ; i < 3 ; i++ )
			{
				spawnAngledButterflyMsg.Dispatch( this, Cell, angle );
				angle += 2.092301f;
			}
		}
		protected override void		Despawn()
		{
			Bomb<MultiHomingBomb>.Despawn( this );
		}

	}
}
