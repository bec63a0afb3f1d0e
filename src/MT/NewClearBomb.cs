/*
 * Clears the whole board as a wave spreading from Cell. OnBeforeExecute locks every cell of the
 * grid rectangle and every active cell, and copies the active cells into targets. OnExecuting
 * destroys both combo tiles, plays the ready effect and waits 2 game seconds. It then grows a
 * radius each frame and flings away every target the radius has passed. Targets the wave never
 * reaches are faded afterwards, and OnCleanup empties the list.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
	public class NewClearBomb : Bomb
	{
		PointI						other;
		List<PointI>				targets	= new List<PointI>();

		public bool					Setup( PointI cell, PointI otherCell )
		{
			BeginSetup();
			Cell = cell;
			other = otherCell;
			Fsm.Setup( this, State.Execute );
			return EndSetup();
		}
		protected override void		OnCleanup()
		{
			base.OnCleanup();
			targets.Clear();
		}
		protected override void		OnBeforeExecute()
		{
			AddDestroyableUsedBomb( Cell );
			AddDestroyableUsedBomb( other );
			for( int i = 0 ; i < Grid.Size.x ; i++ )
			{
				for( int j = 0 ; j < Grid.Size.y ; j++ )
				{
					Lock( new PointI( i, j ) );
				}
			}
			foreach( var cell in Grid.ActiveCells )
			{
				Lock( cell );
			}
			targets.AddRange( Grid.ActiveCells );
		}
		protected override IEnumerator	OnExecuting()
		{
			DestroyTile( Cell, Tile.DestroyAnimation.Fade, false, false );
			DestroyTile( other, Tile.DestroyAnimation.Focus, Cell );
			SoundModule.PlaySound( "CubeCubeCombo" );
			TriggerBoomHaptic();
			var cubePos = Coordinates.CellToWorld( Cell );
			FXPlayer.PlayOneShot( "FX/Prefab/Fx_cube_cube_ready", cubePos + new Vector3( 0.02f, -0.06f ), 5f );
			yield return WaitFor.GameSeconds( 2f );
			FXPlayer.PlayOneShot( "FX/Prefab/Fx_cube_cube_active", cubePos + new Vector3( 0.02f, -0.06f ), 10f );
			NotifyBursted();

			float	dist = 0f;
			Vector2	cellVec = Cell.ToVector2();
			// The radius grows by 15 per second of frame time, so the wave lasts about one second.
			// A target 3 cells from Cell goes once dist passes 3, about 0.2 seconds in.
			while( dist < 15f )
			{
				// Walking the list backwards keeps RemoveAt from shifting entries that have not
				// been checked yet.
				for( int i = targets.Count - 1 ; 0 <= i ; i-- )
				{
					if( Vector2.Distance( targets[i].ToVector2(), cellVec ) < dist )
					{
						Vector2	dir = targets[i].ToVector2() - Cell.ToVector2();
						// The fly destination lies 20 units out along the same direction. For a
						// target straight to the right the offset is (20,0) before rounding.
						var flyCell = Cell + Coordinates.RoundToCell( dir.normalized * 20f );
						DestroyTile( targets[i], Tile.DestroyAnimation.FlyAway, flyCell, false, false );
						targets.RemoveAt( i );
					}
				}
				dist += Time.deltaTime * 15f;
				yield return WaitFor.Update();
			}
			// Targets at distance 15 or more are never passed by the strict check above, so they
			// are faded here.
			foreach( var target in targets )
			{
				DestroyTile( target, Tile.DestroyAnimation.Fade, false, false );
			}
			targets.Clear();
			yield return WaitFor.Update();
		}
		protected override void		Despawn()
		{
			Bomb<NewClearBomb>.Despawn( this );
		}
	}
}
