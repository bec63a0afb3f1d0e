using GoogleMobileAds.Api;

namespace Melvezo
{
    /// <summary>
    /// Starts Google Mobile Ads, sets up the ad entities asked for and builds their ad requests.
    /// Builder is read at request time, so extras added after registration still count.
    /// </summary>
    public class AdMobModule : Module
    {
        public string AppIdForAdMob;
        public bool UseRewardBasedVideoAd;
        public bool UseInterstitialAd;
        public bool EnableTestMode;
        public AdRequest.Builder Builder { get; } = new AdRequest.Builder();

        private RewardBasedVideoAd rewardBasedVideoAd;
        private InterstitialAd interstitialAd;

        public override void OnRegistered()
        {
            MobileAds.Initialize(AppIdForAdMob);
            if (EnableTestMode)
            {
                Builder.AddTestDevice(AdRequest.TestDeviceSimulator);
            }
            if (UseRewardBasedVideoAd)
            {
                rewardBasedVideoAd = new RewardBasedVideoAd();
                rewardBasedVideoAd.Setup();
            }
            if (UseInterstitialAd)
            {
                interstitialAd = new InterstitialAd();
                interstitialAd.Setup();
            }
        }

        public override void OnUnregistering()
        {
            Smart.Cleanup(ref rewardBasedVideoAd);
            Smart.Cleanup(ref interstitialAd);
        }

        public AdRequest BuildRequest()
        {
            return Builder.Build();
        }
    }
}
