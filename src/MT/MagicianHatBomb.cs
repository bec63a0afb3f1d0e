/*
 * Turns a magician-hat tile into summons. OnBeforeExecute asks every summon group in the info for
 * its picks, locks each picked cell and stores it in targets. OnExecuting plays the hat effect,
 * waits 0.25 game seconds, starts one AddSummon chore per target and waits until all of them
 * finish. Each AddSummon flies a laser effect from the hat to its target and then calls Summon on
 * the target. OnCleanup drops the info and the stored targets.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using Dest.Math;

namespace MT
{
	public class MagicianHatBomb : Bomb
	{
		MagicianHatInfo				info;
		List<SummonTarget>			targets	= new List<SummonTarget>();

		public bool					Setup( PointI cell, MagicianHatInfo magicianHatInfo )
		{
			BeginSetup();
			Cell = cell;
			info = magicianHatInfo;
			Fsm.Setup( this, State.Execute );
			return EndSetup();
		}
		protected override void		OnCleanup()
		{
			base.OnCleanup();
			info = null;
			targets.Clear();
		}
		protected override void		OnBeforeExecute()
		{
			foreach( var summonGroup in info.SummonGroups )
			{
				var tmp = summonGroup.Select();
				foreach( var summonTarget in tmp )
				{
					Lock( summonTarget.Cell );
					targets.Add( summonTarget );
				}
			}
			Lock( Cell );
		}
		protected override IEnumerator	OnExecuting()
		{
			FXPlayer.PlayOneShot( "FX/Prefab/Fx_magic_hat_active_01", Coordinates.CellToWorld( Cell ), 1f, 0f, 1.3f );
			TriggerBoomHaptic();
			yield return WaitFor.GameSeconds( 0.25f );
			List<ChoreSignalChoreFinished>		waits	= new List<ChoreSignalChoreFinished>();
			foreach( var summonTarget in targets )
			{
				// The chores run side by side, so every flight starts together and the wait below
				// ends with the slowest one.
				var chore = Chore.Execute<SummonTarget>( AddSummon, summonTarget );
				waits.Add( WaitFor.Chore( chore ) );
			}
			yield return WaitFor.All<ChoreSignalChoreFinished>( waits );
		}
		protected override void		Despawn()
		{
			Bomb<MagicianHatBomb>.Despawn( this );
		}
		IEnumerator			AddSummon( SummonTarget summonTarget )
		{
			var fromPos = Coordinates.CellToWorld( Cell );
			var toPos = Coordinates.CellToWorld( summonTarget.Cell );
			// Flight time grows with distance. A target 4 world units away gives 0.25 + 0.4 = 0.65
			// seconds of travel, and the effect lives 0.5 seconds longer, 1.15 seconds in all.
			float dist = (fromPos - toPos).Length();
			float time = 0.25f;
			float interval = dist * 0.1f;
			float remain = 0.5f;
			FXPlayer	fx = FXPlayer.PlayOneShot( "FX/Prefab/Fx_cube_laser_01", fromPos, time + interval + remain );
			if( fx != null )
			{
				// Clears the trail so that it starts empty at fromPos.
				fx.Fx.FindChildByName<TrailRenderer>( "main" ).Clear();
			}
			// The flight runs on Unity frame time, not on the game-second waits used elsewhere.
			TimeTracker tracker = TimeTracker.Create( time + interval, ClockType.UnityFrameTime );
			while( !tracker.IsIntervalOver )
			{
				var t = Easing.Linear( tracker.IntervalRate01 );
				if( fx != null )
				{
					fx.SetPosition( Vector3.LerpUnclamped( fromPos, toPos, t ) );
				}
				yield return WaitFor.Update();
			}
			// Snaps the effect to the end point, because the last frame's rate may stop short of
			// 1.
			if( fx != null ) fx.SetPosition( toPos );
			FXPlayer.PlayOneShot( "FX/Prefab/Fx_magichat_change_01", Coordinates.CellToWorld( summonTarget.Cell ), 2f, 0f, 1f );
			var summonTile = summonTarget.Summon( this );
			// Bomb tiles get the creation sound and haptic at once; other tiles play a tap after
			// 0.1 game seconds.
			if( summonTile is MT.BombTile )
			{
				SoundModule.PlaySound( "BonusCreate" );
				HapticModule.TriggerHaptic( HapticType.DeployBomb );
			}
			else
			{
				yield return WaitFor.GameSeconds( 0.1f );
				summonTile.PlayTap();
			}
		}
	}
}
