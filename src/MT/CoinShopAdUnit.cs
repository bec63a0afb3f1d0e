/*
 * Coin shop ad slot rewarding 50 coins, built on CoolTimeAdUnit with eight-hour cool times for
 * both success and failure. The current cool time and last watch time persist in BasicStorage, and
 * the view count in StashStorage.
 */
using System;
using UnityEngine;
using Melvezo;
using MT.Common;
using MT.Model;
using MT.Protocol;

namespace MT
{
	public class CoinShopAdUnit : CoolTimeAdUnit
	{
		AdReward reward = new AdReward() { Kind = AdRewardKind.Coin, Amount = 50 };
		/// <summary>
		/// The same eight hours apply to either outcome.
		/// </summary>
		TimeSpan successCoolTime = new TimeSpan(8, 0, 0);
		TimeSpan failCoolTime = new TimeSpan(8, 0, 0);
		
		//--------------------------------------------------------------------------------
		public override AdKind Kind => AdKind.CoinShop;
		public override AdReward Reward => reward;
		public override DateTime LastWatchTime
		{
			get => BasicStorage.LastWatchTimeForCoinShopAd;
			protected set => BasicStorage.LastWatchTimeForCoinShopAd = value;
		}
		public override int CumulativeWatchCount
		{
			get => StashStorage.GetInt("CoinShopAdWatchCount", 0);
			protected set => StashStorage.SetInt("CoinShopAdWatchCount", value);
		}

		public override TimeSpan SuccessCoolTime => successCoolTime;
		public override TimeSpan FailCoolTime => failCoolTime;
		protected override TimeSpan CurrentCoolTime
		{
			// Stored in BasicStorage apart from the ticket slot's cool time, so each slot runs its
			// own cool time.
			get => BasicStorage.CoinShopAdCoolTime;
			set => BasicStorage.CoinShopAdCoolTime = value;
		}

		//--------------------------------------------------------------------------------
		public override bool IsAvailable()
		{
			// Adds no condition of its own and defers entirely to the base.
			return base.IsAvailable();
		}

		public override void WatchFinish(bool isCompleted)
		{
			base.WatchFinish(isCompleted);
            
			// Tracking runs on every finish, completed or not; the base call handles counting.
			NxAdsModule.TrackingEvent("AD_SHOP COIN", false);
			NxAdsModule.TrackingEvent("AD_COINSHOP_T1_IMP", false);
			NxAdsModule.TrackingEvent("AD_COINSHOP_T1_USER", true);
		}
	}
}
