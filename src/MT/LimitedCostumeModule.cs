using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;

namespace MT
{
    /// <summary>
    /// Sells the limited-time costume bundles for coins; without enough coins the coin shop opens.
    /// </summary>
    public class LimitedCostumeModule : Module
    {
        public class ItemInfo
        {
            public List<CostumeItem> Items;
            public int Price;
        }

        [Injection] SyncReportModule syncModule;
        [Injection] WardrobeModule wardrobeModule;

        /// <summary>
        /// The whole price is reported with the bundle's first piece; onBought runs only when the
        /// server side takes it.
        /// </summary>
        public IEnumerator TryBuyItem(ItemInfo info, Action onBought)
        {
            if (SyncResources.Coin < info.Price)
            {
                yield return DialogSequence.PurchaseCoin(true, I18N.GetText("dialog_noCoin"), DialogOptions.AutoCloseChildDialog);
                yield break;
            }

            if (!syncModule.BuyCostume(info.Items[0].GetUniqueKey(), new CostumeSalePrice { Gold = info.Price }))
                yield break;

            SoundModule.PlaySound("PayCoin");
            foreach (var item in info.Items)
                wardrobeModule.Collect(item);

            onBought.Fire();
        }
    }
}
