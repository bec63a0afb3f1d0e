using Melvezo;
using MT.Common;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// One product card of the coin shop (prefabs Town/CoinShopItem, Package, SpecialOffer,
    /// PiggyBank): its price on the OK button, the coins and items it gives, and the row it sells.
    /// </summary>
    public class ShopItemComponent : MonoBehaviour
    {
        public PayItemRow Row { get; private set; }
        public ShopItemType ShopItemType { get; private set; }

        public void Setup(ShopItemSlot slot)
        {
            Row = slot.Row;
            ShopItemType = slot.ShopItemType;

            SetText("OkButton/Text", slot.Product == null ? $"${Row.Price}" : slot.Product.LocalizedPrice);
            // The piggy bank pays out the coins saved in it.
            SetText("CoinText", (ShopItemType == ShopItemType.PiggyBank ? PiggyBankModule.CurrentCoin : Row.TotalCoin).ToString("###,##0"));
            // Only the items the product gives are listed, as SpecialOfferDialog lists them.
            SetItem("RocketAndButterfly", Row.RocketAndButterfly);
            SetItem("Bomb", Row.Bomb);
            SetItem("Cube", Row.Cube);
            SetItem("Eraser", Row.Eraser);
            SetActive("SpecialBg", slot.SpecialBg);
            SetActive("Tag", slot.PayItemArgs != null && !slot.PayItemArgs.ShopTag.IsNullOrEmpty());
        }

        public void CleanUp()
        {
            Row = null;
            ShopItemType = ShopItemType.Normal;
        }

        void SetItem(string name, int count)
        {
            SetActive("Items/" + name, count != 0);
            SetText("Items/" + name + "/Text", "x" + count);
        }

        void SetText(string path, string text)
        {
            var label = transform.FindChildByPath<Text>(path);
            if (label != null)
                label.SetText(text);
        }

        void SetActive(string path, bool active)
        {
            var child = transform.FindChildByPath<RectTransform>(path);
            if (child != null)
                child.SetActive(active);
        }
    }
}
