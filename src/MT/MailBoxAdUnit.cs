/*
 * Mail box ad unit that grants 50 coins, with the same two-counter and last-watch-time storage as
 * the other count-limited units. It is available only once Level.IsCleared(10) holds and the base
 * checks pass. Completed views send three tracking events, the last one at most once a day.
 */
using MT.Common;
using MT.Model;
using System;

namespace MT
{
    public class MailBoxAdUnit : CountLimitAdUnit
    {
        /// <summary>
        /// A single instance is created per unit and returned by Reward.
        /// </summary>
        private AdReward reward = new AdReward() { Kind = AdRewardKind.Coin, Amount = 50 };

        public override AdKind Kind => AdKind.MailBox;
        public override AdReward Reward => reward;
        public override DateTime LastWatchTime { get => BasicStorage.LastWatchTimeForMailBoxAd; protected set => BasicStorage.LastWatchTimeForMailBoxAd = value; }
        public override int CumulativeWatchCount { get => StashStorage.GetInt("MailBoxAdWatchCount", 0); protected set => StashStorage.SetInt("MailBoxAdWatchCount", value); }
        public override int MaxWatchCount => MaxWatchCountPerDay;
        public override int CurrentWatchCount { get => BasicStorage.MailBoxAdWatchCount; protected set => BasicStorage.MailBoxAdWatchCount = value; }

        const int MaxWatchCountPerDay = 2;

        public override bool IsAvailable()
        {
            // The level check runs first, so the base availability check is skipped while it
            // fails.
            return Level.IsCleared(10) && base.IsAvailable();
        }

        public override void WatchFinish(bool isCompleted)
        {
            base.WatchFinish(isCompleted);

            if (isCompleted == false)
                return;

            NxAdsModule.TrackingEvent("AD_MAIL COIN");
            NxAdsModule.TrackingEvent("AD_MAIL_T1_IMP");
            NxAdsModule.TrackingEvent("AD_MAIL_T1_USER", true);
        }

        protected override TimeSpan GetPeriod()
        {
            // Tier 3 gets a two-hour period and every other tier three hours.
            var tier = AdModule.GetTier();
            switch (tier)
            {
                case 3: return new TimeSpan(2, 0, 0);
                default: return new TimeSpan(3, 0, 0);
            }
        }
    }
}
