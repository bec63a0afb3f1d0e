/*
 * Gates an ad unit behind a cooldown. It becomes available once the clock passes the last watch
 * time plus a cooldown chosen by whether the last watch started.
 */
using System;

namespace MT
{
	public abstract class CoolTimeAdUnit : AdUnit
	{
		public abstract TimeSpan SuccessCoolTime { get; }

		public abstract TimeSpan FailCoolTime { get; }
		
		protected abstract TimeSpan CurrentCoolTime { get; set; }
		
		public DateTime NextWatchTime => LastWatchTime + CurrentCoolTime;

		public override bool IsAvailable()
		{
			// The comparison is strict, so at exactly NextWatchTime the unit is still unavailable.
			return TimeModule.ClockTime > NextWatchTime;
		}

		public override void UpdateWatchTime(bool isStarted)
		{
			CurrentCoolTime = isStarted ? SuccessCoolTime : FailCoolTime;

			base.UpdateWatchTime(isStarted);
		}
	}
}
