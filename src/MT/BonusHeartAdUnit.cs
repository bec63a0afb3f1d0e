/*
 * Ad slot rewarding one heart, offered only while the heart count is below five. Its last watch
 * time lives in BasicStorage and its view count in StashStorage.
 */
using System;
using UnityEngine;
using Melvezo;
using MT.Common;
using MT.Model;
using MT.Protocol;

namespace MT
{
	public class BonusHeartAdUnit : AdUnit
	{
		AdReward reward = new AdReward() { Kind = AdRewardKind.Heart, Amount = 1 };
		
		//--------------------------------------------------------------------------------
		public override AdKind Kind => AdKind.BonusHeart;
		public override AdReward Reward => reward;
		public override DateTime LastWatchTime
		{
			get => BasicStorage.LastWatchTimeForBonusHeartAd;
			protected set => BasicStorage.LastWatchTimeForBonusHeartAd = value;
		}
		public override int CumulativeWatchCount
		{
			get => StashStorage.GetInt("BonusHeartAdWatchCount", 0);
			protected set => StashStorage.SetInt("BonusHeartAdWatchCount", value);
		}

		//--------------------------------------------------------------------------------
		public override bool IsAvailable()
		{
			// The base check returns true, so availability rests on the heart count alone.
			return Heart.CurrentState.Count < 5 && base.IsAvailable();
		}

		public override void WatchFinish(bool isCompleted)
		{
			base.WatchFinish(isCompleted);
			// Incomplete views send no tracking events; the base call has already decided whether
			// to count the view.
			if (isCompleted == false) return;
			
			NxAdsModule.TrackingEvent("AD_HEART", false);
			NxAdsModule.TrackingEvent("AD_HEART_T1_IMP", false);
			NxAdsModule.TrackingEvent("AD_HEART_T1_USER", true);
		}
	}
}
