// Stand-in for the publisher SDK's NXPToyBillingProduct.
namespace NPA
{
    public class NXPToyBillingProduct
    {
        public string productId;
        public int valid;
        public long priceAmountMicros;
        public string priceCurrencyCode;
        public string localizedPrice;
        public string localizedTitle;
        public string localizedDescription;
    }
}
