/*
 * Manages one AdMob interstitial at a time. Request builds and loads an ad for a unit id, Show
 * displays it once it is loaded, and load and close outcomes are queued as LoadFinished and
 * InterstitialClosed messages. Each new load, and each close, destroys the previous native ad
 * through Clear, which also resets UnitId, the loading flag and IsUsed.
 */
using System;
using GoogleMobileAds.Api;
using UnityEngine;

namespace Melvezo
{
    public class InterstitialAd : ResettableEntity
    {
        public class LoadFinished : MessageBase
        {
            public bool Success;
            public string Message;
        }

        public class InterstitialClosed : MessageBase
        {
        }

        public string UnitId { get; private set; }
        public bool IsLoadinginterstitial { get; private set; }
        /// <summary>
        /// Set once Show succeeds, so a later Request for the same unit loads a fresh ad instead of
        /// reusing the one already shown.
        /// </summary>
        public bool IsUsed { get; private set; }
        public bool IsLoaded
        {
            get { return interstitial != null && interstitial.IsLoaded(); }
        }

        [Injection]
        private AdMobModule adMobModule;
        private global::GoogleMobileAds.Api.InterstitialAd interstitial;

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
            Clear();
        }

        private void OnInterstitialLoaded(object sender, EventArgs e)
        {
            IsLoadinginterstitial = false;
            new LoadFinished {Success = true}.EnqueueDispatch();
        }

        private void OnInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs e)
        {
            IsLoadinginterstitial = false;
            new LoadFinished {Success = false, Message = e.Message}.EnqueueDispatch();
        }

        private void OnInterstitialClosed(object sender, EventArgs e)
        {
            new InterstitialClosed().EnqueueDispatch();
            // The closed ad is destroyed and UnitId cleared, so the next Request builds a new ad.
            Clear();
        }

        /// <summary>
        /// For example, calling Request("a") while "a" is loading, or is loaded and not yet shown,
        /// returns at once. A different unit, or the same unit after Show, discards the current ad
        /// and starts a new load. Both paths return true.
        /// </summary>
        public bool Request(string unitId)
        {
            if (UnitId == unitId)
            {
                if (IsLoadinginterstitial || IsLoaded)
                {
                    if (!IsUsed)
                    {
                        return true;
                    }
                }
            }

            if (IsLoadinginterstitial)
            {
                // A pending load is reported as failed, so listeners waiting on it still get a
                // LoadFinished.
                new LoadFinished {Success = false, Message = "Canceled to load another ad."}.EnqueueDispatch();
            }

            // Create calls Clear, which resets the loading flag, so the flag must be set after
            // this call.
            Create(unitId);
            IsLoadinginterstitial = true;
            var request = adMobModule.BuildRequest();
            interstitial.LoadAd(request);
            return true;
        }

        public bool Show()
        {
            if (interstitial == null)
            {
                Debug.LogError("Interstitial is null");
                return false;
            }
            if (!interstitial.IsLoaded())
            {
                Debug.Log("Interstitial is not ready yet");
                return false;
            }

            interstitial.Show();
            IsUsed = true;
            return true;
        }

        private void Create(string unitId)
        {
            Clear();
            UnitId = unitId;
            interstitial = new global::GoogleMobileAds.Api.InterstitialAd(unitId);

            interstitial.OnAdLoaded += OnInterstitialLoaded;
            interstitial.OnAdFailedToLoad += OnInterstitialFailedToLoad;
            interstitial.OnAdClosed += OnInterstitialClosed;
        }

        private void Clear()
        {
            if (interstitial != null)
            {
                interstitial.OnAdLoaded -= OnInterstitialLoaded;
                interstitial.OnAdFailedToLoad -= OnInterstitialFailedToLoad;
                interstitial.OnAdClosed -= OnInterstitialClosed;
                interstitial.Destroy();
                interstitial = null;
            }

            UnitId = null;
            IsLoadinginterstitial = false;
            IsUsed = false;
        }
    }
}
