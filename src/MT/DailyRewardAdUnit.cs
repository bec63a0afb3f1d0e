/*
 * Defines the daily reward ad, which has no reward object. It keeps its last watch time in
 * BasicStorage and its cumulative count in StashStorage under a fixed key, defaulting to 0.
 */
using System;
using MT.Common;
using MT.Model;

namespace MT
{
	public class DailyRewardAdUnit : AdUnit
	{
		public override AdKind Kind => AdKind.DailyReward;
		
		public override AdReward Reward => null;
		
		public override DateTime LastWatchTime
		{
			get => BasicStorage.LastWatchTimeForDailyRewardAd; 
			protected set => BasicStorage.LastWatchTimeForDailyRewardAd = value;
		}

		public override int CumulativeWatchCount
		{
			get => StashStorage.GetInt("DailyRewardAdWatchCount", 0); 
			protected set => StashStorage.SetInt("DailyRewardAdWatchCount", value); 
		}

		public override void WatchFinish(bool isCompleted)
		{
			base.WatchFinish(isCompleted);
			
			// Tracking events are sent only for completed watches, after the base handling has
			// run.
			if (!isCompleted)
			{
				return;
			}
			
			NxAdsModule.TrackingEvent("AD_DAILYREWARD_T1_IMP", false);
			NxAdsModule.TrackingEvent("AD_DAILYREWARD_T1_USER", true);
		}
	}
}
