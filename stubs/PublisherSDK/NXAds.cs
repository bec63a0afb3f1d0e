// Stand-in for the publisher SDK's NXAds attribution tracker (nothing is sent; the user id is kept).
namespace com.nexon.mpub
{
    public class NXAds
    {
        public static NXAds instance { get; } = new NXAds();

        public string UserId { get; private set; }

        public void setUserId(string userId)
        {
            UserId = userId;
        }

        public void trackingEvent(string eventName)
        {
        }

        public void trackingPurchase(string itemId, double price, string currency)
        {
        }
    }
}
