/*
 * Holds a friend's ids, stage and butterfly-event catch count, plus the UTC times of the last
 * heart asking and heart sending.
 */
using System;

namespace MT.Common
{
	public class Friend
	{
		// SsoMember.UserId
		public long UserId;
		// SsoMember.Npsn
		public string Npsn;
		public int StageNumber;
		public string ButterflyEventId;
		public int ButterflyCatchCount;

		// Utc
		public DateTime LastHeartAskingTime;
		// Utc
		public DateTime LastHeartSendingTime;
	}
}
