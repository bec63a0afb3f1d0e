// Stand-in for Google Mobile Ads' RewardBasedVideoAd: loads on the next frame; shown, it is watched to the end, rewards and closes.
using System;

namespace GoogleMobileAds.Api
{
    public class RewardBasedVideoAd
    {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        private bool loaded;

        private RewardBasedVideoAd()
        {
        }

        /// <summary>
        /// Unlike the real ad, adUnitId is ignored, loading never fails (OnAdFailedToLoad is never
        /// raised), and Show always grants a fixed reward of 1 "reward" rather than the unit's
        /// configured one.
        /// </summary>
        public void LoadAd(AdRequest request, string adUnitId)
        {
            LibraryDriver.Ensure();
            LibraryDriver.Post(() =>
            {
                loaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (!loaded)
                return;
            loaded = false;
            LibraryDriver.Post(() => OnAdOpening?.Invoke(this, EventArgs.Empty));
            LibraryDriver.Post(() => OnAdRewarded?.Invoke(this, new Reward { Type = "reward", Amount = 1 }));
            LibraryDriver.Post(() => OnAdClosed?.Invoke(this, EventArgs.Empty));
        }
    }
}
