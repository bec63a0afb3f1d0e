/*
 * Ad slot rewarding one battery pack, offered only while the pack count is below MAX_COUNT. Its
 * last watch time lives in BasicStorage and its view count in StashStorage. After a completed view
 * it sends three tracking events.
 */
using System;
using UnityEngine;
using Melvezo;
using MT.Common;
using MT.Model;
using MT.Protocol;

namespace MT
{
	public class BonusBatteryPackAdUnit : AdUnit
	{
		AdReward reward = new AdReward() { Kind = AdRewardKind.BatteryPack, Amount = 1 };

		//--------------------------------------------------------------------------------
		public override AdKind Kind => AdKind.BonusBatteryPack;
		public override AdReward Reward => reward;
		public override DateTime LastWatchTime
		{
			get => BasicStorage.LastWatchTimeForBonusBatteryPackAd;
			protected set => BasicStorage.LastWatchTimeForBonusBatteryPackAd = value;
		}
		public override int CumulativeWatchCount
		{
			get => StashStorage.GetInt("BonusBatteryPackAdWatchCount", 0);
			protected set => StashStorage.SetInt("BonusBatteryPackAdWatchCount", value);
		}

		//--------------------------------------------------------------------------------
		public override bool IsAvailable()
		{
			// The base check returns true, so availability rests on the pack count alone.
			return BatteryPack.CurrentCount < BatteryPack.MAX_COUNT && base.IsAvailable();
		}

		public override void WatchFinish(bool isCompleted)
		{
			base.WatchFinish(isCompleted);
            
			// Tracking is skipped for incomplete views, after the base call has already run.
			if (isCompleted == false)
				return;
            
			NxAdsModule.TrackingEvent("AD_BATTERY", false);
			NxAdsModule.TrackingEvent("AD_BATTERY_T1_IMP", false);
			NxAdsModule.TrackingEvent("AD_BATTERY_T1_USER", true);
		}
	}
}
