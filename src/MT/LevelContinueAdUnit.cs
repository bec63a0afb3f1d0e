/*
 * Ad unit for continuing a level, with no reward, built on CountLimitAdUnit. CurrentWatchCount
 * lives in BasicStorage and is compared with a maximum of 2. A cumulative count lives in
 * StashStorage, and the last watch time is stored as well. The period returned to the base class
 * is three hours.
 */
using MT.Common;
using MT.Model;
using System;

namespace MT
{
    public class LevelContinueAdUnit : CountLimitAdUnit
    {
        public override AdKind Kind => AdKind.LevelContinue;
        public override AdReward Reward => null;
        public override DateTime LastWatchTime { get => BasicStorage.LastWatchTimeForLevelContinueAd; protected set => BasicStorage.LastWatchTimeForLevelContinueAd = value; }
        public override int CumulativeWatchCount { get => StashStorage.GetInt("LevelContinueAdWatchCount", 0); protected set => StashStorage.SetInt("LevelContinueAdWatchCount", value); }
        public override int MaxWatchCount => MaxWatchCountPerDay;
        public override int CurrentWatchCount { get => BasicStorage.LevelContinueAdWatchCount; protected set => BasicStorage.LevelContinueAdWatchCount = value; }

        const int MaxWatchCountPerDay = 2;

        public override bool IsAvailable()
        {
            return base.IsAvailable();
        }

        public override void WatchFinish(bool isCompleted)
        {
            // The base bookkeeping runs for every finish, completed or not. Tracking happens only
            // for completed views.
            base.WatchFinish(isCompleted);

            if (isCompleted == false)
                return;

            NxAdsModule.TrackingEvent("AD_CONTINUE");
            NxAdsModule.TrackingEvent("AD_CONTINUE_T1_IMP");
            // The true flag makes NxAdsModule send this user event at most once per tracking day.
            NxAdsModule.TrackingEvent("AD_CONTINUE_T1_USER", true);
        }

        protected override TimeSpan GetPeriod()
        {
            return new TimeSpan(3, 0, 0);
        }
    }
}
