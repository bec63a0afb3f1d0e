/*
 * Ad slot with no reward object whose last watch time is kept only in memory, while its view count
 * persists in StashStorage. Unlike the heart and battery slots, it sends its three tracking events
 * after every finished watch, completed or not.
 */
using System;
using UnityEngine;
using Melvezo;
using MT.Common;
using MT.Model;
using MT.Protocol;

namespace MT
{
	public class BonusCostumeAdUnit : AdUnit
	{
		//--------------------------------------------------------------------------------
		public override AdKind Kind => AdKind.BonusCostume;
		public override AdReward Reward => null;
		public override DateTime LastWatchTime { get; protected set; }

		public override int CumulativeWatchCount
		{
			get => StashStorage.GetInt("BonusCostumeAdWatchCount", 0);
			protected set => StashStorage.SetInt("BonusCostumeAdWatchCount", value);
		}

		//--------------------------------------------------------------------------------
		public override void WatchFinish(bool isCompleted)
		{
			base.WatchFinish(isCompleted);
			
			NxAdsModule.TrackingEvent("AD_CLOTH", false);
			NxAdsModule.TrackingEvent("AD_CLOTH_T1_IMP", false);
			NxAdsModule.TrackingEvent("AD_CLOTH_T1_USER", true);
		}
	}
}
