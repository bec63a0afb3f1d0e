/*
 * Limits an ad unit to MaxWatchCount started watches per period. Once a full period has passed
 * since the last watch, the unit is available again.
 */
using System;

namespace MT
{
	public abstract class CountLimitAdUnit : AdUnit
	{
		public abstract int MaxWatchCount { get; }
		
		public abstract int CurrentWatchCount { get; protected set; }
		
		protected abstract TimeSpan GetPeriod();
		
		public override bool IsAvailable()
		{
			if (LastWatchTime + GetPeriod() < TimeModule.ClockTime)
			{
				return true;
			}

			return CurrentWatchCount < MaxWatchCount;
		}
		
		public override void UpdateWatchTime(bool isStarted)
		{
			if (isStarted)
			{
				// A lapsed period resets the count before the increment, so the first watch of a
				// new period counts as 1.
				if (LastWatchTime + GetPeriod() < TimeModule.ClockTime)
				{
					CurrentWatchCount = 0;
				}
				
				++CurrentWatchCount;
			}

			base.UpdateWatchTime(isStarted);
		}
	}
}
