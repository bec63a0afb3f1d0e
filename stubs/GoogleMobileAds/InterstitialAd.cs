// Stand-in for Google Mobile Ads' InterstitialAd: loads on the next frame; shown, it closes on the frame after.
using System;

namespace GoogleMobileAds.Api
{
    public class InterstitialAd
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClosed;

        private bool loaded;
        private bool destroyed;

        /// <summary>
        /// adUnitId is ignored, and LoadAd here always succeeds; the real ad loads from that unit
        /// and can raise OnAdFailedToLoad.
        /// </summary>
        public InterstitialAd(string adUnitId)
        {
        }

        public void LoadAd(AdRequest request)
        {
            LibraryDriver.Ensure();
            LibraryDriver.Post(() =>
            {
                if (destroyed)
                    return;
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
            LibraryDriver.Post(() => OnAdClosed?.Invoke(this, EventArgs.Empty));
        }

        public void Destroy()
        {
            destroyed = true;
            loaded = false;
        }
    }
}
