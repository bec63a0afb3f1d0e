/*
 * A count-limited rewarded ad for the to-do list that pays 50 coins, with at most 2 views counted
 * per period. Its counters and last watch time are kept in BasicStorage and StashStorage. It is
 * offered only after level 10 is cleared and the base class allows it. The period is 2 hours for
 * ad tier 3 and 3 hours otherwise.
 */
using System;

namespace MT
{
    public class TodoListAdUnit : CountLimitAdUnit
    {
        public override Common.AdKind Kind => Common.AdKind.TodoList;
        public override AdReward Reward => reward;
        public override DateTime LastWatchTime { get => Model.BasicStorage.LastWatchTimeForTodoListAd; protected set => Model.BasicStorage.LastWatchTimeForTodoListAd = value; }
        /// <summary>
        /// The cumulative total lives in StashStorage under this exact key, so renaming the key
        /// would reset the count kept on existing installs.
        /// </summary>
        public override int CumulativeWatchCount { get => Model.StashStorage.GetInt("TodoListAdWatchCuont", 0); protected set => Model.StashStorage.SetInt("TodoListAdWatchCuont", value); }
        public override int MaxWatchCount => 2;
        public override int CurrentWatchCount { get => Model.BasicStorage.TodoListAdWatchCount; protected set => Model.BasicStorage.TodoListAdWatchCount = value; }

        private AdReward reward = new AdReward
        {
            Kind = AdRewardKind.Coin,
            Amount = 50
        };

        public override bool IsAvailable()
        {
            return Level.IsCleared(10) && base.IsAvailable();
        }

        public override void WatchFinish(bool isCompleted)
        {
            // The base class records the watch first. The tracking events are sent only for
            // completed views.
            base.WatchFinish(isCompleted);
            if (isCompleted)
            {
                NxAdsModule.TrackingEvent("AD_TODO COIN", false);
                NxAdsModule.TrackingEvent("AD_TODO_T1_IMP", false);
                NxAdsModule.TrackingEvent("AD_TODO_T1_USER", true);
            }
        }

        protected override TimeSpan GetPeriod()
        {
            switch (AdModule.GetTier())
            {
                // Tier 3 gets the shorter 2-hour period. Every other tier, including unexpected
                // values, gets 3 hours.
                case 3: return new TimeSpan(2, 0, 0);
                default: return new TimeSpan(3, 0, 0);
            }
        }
    }
}
