/*
 * Holds a product's id, price in micros, currency code, and localized title, description and price
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MT.Common
{
    // 통하 상품 정보
    public class ToyProductInfo
    {
        public string ProductId;
        public long PriceAmountMicros;
        public string LocalizedDescription;
        public string LocalizedPrice;
        public string LocalizedTitle;
        public string PriceCurrencyCode;
    }
}
