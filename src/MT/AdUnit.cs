/*
 * Abstract base for rewarded ad slots. Each subclass supplies its kind, its reward and the storage
 * behind LastWatchTime and CumulativeWatchCount, and this class stamps watch times and counts
 * completed views. UpdateWatchTime records the clock time and saves BasicStorage. WatchFinish adds
 * one view only when the view completed, then saves StashStorage.
 */
using System;
using UnityEngine;
using Melvezo;
using MT.Common;
using MT.Model;
using MT.Protocol;

namespace MT
{
	public abstract class AdUnit : ResettableEntity
	{
		public abstract AdKind Kind { get; }
        public abstract AdReward Reward { get; }
        public abstract DateTime LastWatchTime { get; protected set; }
        public abstract int CumulativeWatchCount { get; protected set; }

		[Injection] protected TimeModule TimeModule;

		//--------------------------------------------------------------------------------
		protected override bool OnSetup()
		{
			return true;
		}

		protected override void OnCleanup()
		{
		}

		//--------------------------------------------------------------------------------
		[Handler]
		private void Handler(DevResetWatchTimeCall msg)
		{
			// Setting MinValue puts the last watch as far back as DateTime allows.
			LastWatchTime = DateTime.MinValue;
		}

		//--------------------------------------------------------------------------------
		public virtual bool IsAvailable()
		{
			return true;
		}

		/// <summary>
		/// isStarted is not read here, so the time is stamped on every call.
		/// </summary>
		public virtual void UpdateWatchTime(bool isStarted)
        {
            LastWatchTime = TimeModule.ClockTime;
            StorageModule.SaveNow<BasicStorage>();
        }
        
		public virtual void WatchFinish(bool isCompleted)
		{
			if (isCompleted)
			{
				CumulativeWatchCount += 1;
				StorageModule.SaveNow<StashStorage>();
			}
		}

		//--------------------------------------------------------------------------------
		public class DevResetWatchTimeCall : MessageBase {}
	}
}
