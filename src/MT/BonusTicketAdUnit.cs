/*
 * Ad slot with no reward object, built on CoolTimeAdUnit, that supplies eight-hour cool times for
 * both success and failure. It keeps its current cool time and last watch time in BasicStorage and
 * its view count in StashStorage.
 */
using System;
using UnityEngine;
using Melvezo;
using MT.Common;
using MT.Model;
using MT.Protocol;

namespace MT
{
	public class BonusTicketAdUnit : CoolTimeAdUnit
	{
		/// <summary>
		/// Both spans are eight hours, so a failed watch waits as long as a successful one.
		/// </summary>
		TimeSpan successCoolTime = new TimeSpan(8, 0, 0);
		TimeSpan failCoolTime = new TimeSpan(8, 0, 0);
		
		//--------------------------------------------------------------------------------
		public override AdKind Kind => AdKind.BonusTicket;
		public override AdReward Reward => null;
		public override DateTime LastWatchTime
		{
			get => BasicStorage.LastWatchTimeForBonusTicketAd;
			protected set => BasicStorage.LastWatchTimeForBonusTicketAd = value;
		}
		public override int CumulativeWatchCount
		{
			get => StashStorage.GetInt("BonusTicketAdWatchCount", 0);
			protected set => StashStorage.SetInt("BonusTicketAdWatchCount", value);
		}

		//--------------------------------------------------------------------------------
		public override TimeSpan SuccessCoolTime => successCoolTime;
		public override TimeSpan FailCoolTime => failCoolTime;
		protected override TimeSpan CurrentCoolTime
		{
			// The cool time is read from and written to BasicStorage, so it outlasts a restart
			// along with the last watch time.
			get => BasicStorage.BonusTicketAdCoolTime;
			set => BasicStorage.BonusTicketAdCoolTime = value;
		}

		//--------------------------------------------------------------------------------
		public override void WatchFinish(bool isCompleted)
		{
			base.WatchFinish(isCompleted);
			
			// These events are sent after every finish, whether or not the view completed.
			NxAdsModule.TrackingEvent("AD_TICKET", false);
			NxAdsModule.TrackingEvent("AD_TICKET_T1_IMP", false);
			NxAdsModule.TrackingEvent("AD_TICKET_T1_USER", true);
		}
	}
}
