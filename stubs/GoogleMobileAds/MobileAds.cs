// Stand-in for Google Mobile Ads' MobileAds (start-up of the SDK; nothing is fetched).
namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId)
        {
        }
    }
}
