/*
 * Owns one AdMob rewarded ad for the unit id given at setup. LoadAd creates and loads the native
 * ad when none exists, Show plays it, and SDK events become Loaded, Showed and Closed messages
 * that carry this instance. Failures and Closed go to Receiver, keyed by UnitId, while a
 * successful load or opening is dispatched with no target. A load failure, show failure or close
 * discards the native ad through CleanupRewardedAd, so the next LoadAd starts fresh.
 */
using System;
using GoogleMobileAds.Api;

namespace Melvezo
{
    public class RewardedAd : ResettableEntity<string>
    {
        #region message

        public abstract class RewardedAdMessageBase : MessageBase
        {
            public RewardedAd RewardedAd;
        }

        public class Loaded : RewardedAdMessageBase
        {
            public bool Success;
            public string Message;
        }

        public class Showed : RewardedAdMessageBase
        {
            public bool Success;
            public string Message;
        }

        public class Closed : RewardedAdMessageBase
        {
            public Reward Reward;
            public bool IsEarnedReward;
        }

        #endregion

        public string UnitId { get; private set; }

        public bool IsLoaded
        {
            get { return rewardedAd != null && rewardedAd.IsLoaded(); }
        }

        /// <summary>
        /// The target for EnqueueDispatchTo; it is read when each message is sent, so a change
        /// affects only later messages.
        /// </summary>
        public object Receiver { get; set; }

        [Injection]
        private AdMobModule adMobModule;

        private global::GoogleMobileAds.Api.RewardedAd rewardedAd;
        private bool isEarnedReward;
        private Reward reward;

        protected override bool OnSetup(string unitId)
        {
            UnitId = unitId;
            return true;
        }

        protected override void OnCleanup()
        {
            CleanupRewardedAd();
            UnitId = null;
        }

        public void LoadAd()
        {
            // While an ad exists, whether loading or loaded, this call does nothing. A new ad is
            // created only after cleanup has nulled the old one.
            if (rewardedAd == null)
            {
                CreateAndLoadRewardedAd();
            }
        }

        public void Show()
        {
            if (IsLoaded)
            {
                rewardedAd.Show();
            }
            else
            {
                // An ad that is not loaded is reported through the same Showed message used by the
                // SDK failure path, not through a return value.
                new Showed {RewardedAd = this, Success = false, Message = "RewardedAd not loaded."}
                    .EnqueueDispatchTo(Receiver, UnitId);
            }
        }

        private void CreateAndLoadRewardedAd()
        {
            rewardedAd = new global::GoogleMobileAds.Api.RewardedAd(UnitId);

            rewardedAd.OnAdLoaded += RewardedAdOnOnAdLoaded;
            rewardedAd.OnAdFailedToLoad += RewardedAdOnOnAdFailedToLoad;
            rewardedAd.OnAdOpening += RewardedAdOnOnAdOpening;
            rewardedAd.OnAdFailedToShow += RewardedAdOnOnAdFailedToShow;
            rewardedAd.OnUserEarnedReward += RewardedAdOnOnUserEarnedReward;
            rewardedAd.OnAdClosed += RewardedAdOnOnAdClosed;

            AdRequest request = adMobModule.BuildRequest();
            // Handlers are attached before LoadAd, so events from this load reach them.
            rewardedAd.LoadAd(request);
        }

        private void CleanupRewardedAd()
        {
            if (rewardedAd != null)
            {
                rewardedAd.OnAdLoaded -= RewardedAdOnOnAdLoaded;
                rewardedAd.OnAdFailedToLoad -= RewardedAdOnOnAdFailedToLoad;
                rewardedAd.OnAdOpening -= RewardedAdOnOnAdOpening;
                rewardedAd.OnAdFailedToShow -= RewardedAdOnOnAdFailedToShow;
                rewardedAd.OnUserEarnedReward -= RewardedAdOnOnUserEarnedReward;
                rewardedAd.OnAdClosed -= RewardedAdOnOnAdClosed;
                rewardedAd = null;
            }

            // Clearing the reward state here keeps one ad's reward from appearing in the next ad's
            // Closed message.
            isEarnedReward = false;
            reward = null;
        }

        private void RewardedAdOnOnAdLoaded(object sender, EventArgs e)
        {
            new Loaded {RewardedAd = this, Success = true}.EnqueueDispatch();
        }

        private void RewardedAdOnOnAdFailedToLoad(object sender, AdErrorEventArgs e)
        {
            new Loaded {RewardedAd = this, Success = false, Message = e.Message}.EnqueueDispatchTo(Receiver, UnitId);
            CleanupRewardedAd();
        }

        private void RewardedAdOnOnAdOpening(object sender, EventArgs e)
        {
            new Showed {RewardedAd = this, Success = true}.EnqueueDispatch();
        }

        private void RewardedAdOnOnAdFailedToShow(object sender, AdErrorEventArgs e)
        {
            new Showed {RewardedAd = this, Success = false, Message = e.Message}.EnqueueDispatchTo(Receiver, UnitId);
            CleanupRewardedAd();
        }

        private void RewardedAdOnOnUserEarnedReward(object sender, Reward e)
        {
            isEarnedReward = true;
            // The reward is only recorded here; it is reported in the Closed message when the ad
            // is dismissed.
            reward = e;
        }

        private void RewardedAdOnOnAdClosed(object sender, EventArgs e)
        {
            new Closed {RewardedAd = this, IsEarnedReward = isEarnedReward, Reward = reward}
                .EnqueueDispatchTo(Receiver, UnitId);
            // Cleanup runs after the message was built, because the message has already copied
            // isEarnedReward and reward, which cleanup then clears.
            CleanupRewardedAd();
        }
    }
}
