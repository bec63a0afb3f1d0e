// Stand-in for Google Mobile Ads' RewardedAd: loads on the next frame; shown, it is watched to the end, rewards and closes.
using System;

namespace GoogleMobileAds.Api
{
    public class RewardedAd
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdErrorEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<AdErrorEventArgs> OnAdFailedToShow;
        public event EventHandler<Reward> OnUserEarnedReward;
        public event EventHandler<EventArgs> OnAdClosed;

        private bool loaded;

        public RewardedAd(string adUnitId)
        {
        }

        public void LoadAd(AdRequest request)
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
            {
                LibraryDriver.Post(() => OnAdFailedToShow?.Invoke(this, new AdErrorEventArgs { Message = "Ad not loaded." }));
                return;
            }
            loaded = false;
            // The view ends frames after it opened, as the game waits for the close only once it is shown.
            LibraryDriver.Post(() =>
            {
                OnAdOpening?.Invoke(this, EventArgs.Empty);
                LibraryDriver.Post(() => LibraryDriver.Post(() =>
                {
                    OnUserEarnedReward?.Invoke(this, new Reward { Type = "reward", Amount = 1 });
                    OnAdClosed?.Invoke(this, EventArgs.Empty);
                }));
            });
        }
    }
}
