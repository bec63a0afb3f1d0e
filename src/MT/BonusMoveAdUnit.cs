/*
 * Ad slot with no reward object, offered only once level 13 is cleared. Its last watch time uses
 * the stage start bonus field in BasicStorage, and its view count persists in StashStorage.
 */
using System;
using UnityEngine;
using Melvezo;
using MT.Common;
using MT.Model;
using MT.Protocol;

namespace MT
{
	public class BonusMoveAdUnit : AdUnit
	{
		//--------------------------------------------------------------------------------
		public override AdKind Kind => AdKind.BonusMove;
		public override AdReward Reward => null;
		public override DateTime LastWatchTime
		{
			get => BasicStorage.LastWatchTimeForStageStartBonusAd;
			protected set => BasicStorage.LastWatchTimeForStageStartBonusAd = value;
		}
		public override int CumulativeWatchCount
		{
			get => StashStorage.GetInt("BonusMoveAdWatchCount", 0);
			protected set => StashStorage.SetInt("BonusMoveAdWatchCount", value);
		}

		//--------------------------------------------------------------------------------
		public override bool IsAvailable()
		{
			// The heart and battery slots check their counts, but this slot checks level progress
			// instead.
			return Level.IsCleared(13) && base.IsAvailable();
		}

		public override void WatchFinish(bool isCompleted)
		{
			base.WatchFinish(isCompleted);
			
			// Only completed views send the three tracking events.
			if (isCompleted == false)
				return;
			
			NxAdsModule.TrackingEvent("AD_MOVEBONUS", false);
			NxAdsModule.TrackingEvent("AD_MOVE_T1_IMP", false);
			NxAdsModule.TrackingEvent("AD_MOVE_T1_USER", true);
		}
	}
}
