using System.Collections;
using Melvezo;
using MT.Common;
using MT.Model;

namespace MT
{
    /// <summary>
    /// Purchase flows built of dialogs: the offer is shown, and a confirmed one is bought through
    /// BillingModule.
    /// </summary>
    public static class DialogSequence
    {
        /// <summary>
        /// Opens the coin shop; when coins ran short, a notice (by default "dialog_noCoin") comes
        /// first.
        /// </summary>
        public static IEnumerator PurchaseCoin(bool lackOfCoin = false, string notice = null, DialogOptions options = DialogOptions.AutoClose)
        {
            if (lackOfCoin)
                yield return BasicDialog.Wait(notice ?? I18N.GetText("dialog_noCoin"), I18N.GetText("btn_ok"), options);

            var dialog = CoinShopDialog.Show(options);
            yield return dialog.WaitForClose();
            yield return Buy(dialog);
        }

        /// <summary>
        /// The dialog offers the purchase only once the bank holds its minimum; below it, its OK
        /// only closes it.
        /// </summary>
        public static IEnumerator BuyPiggyBank(PayItemRow item, int currentCoin, string price, bool showProgressBar, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = BuyPiggyBankDialog.Show(item.ArgMin, item.ArgMax, currentCoin, item.ProductId, price, showProgressBar, options);
            yield return dialog.WaitForClose();
            if (dialog.IsConfirmed && currentCoin != 0 && item.ArgMin <= currentCoin)
                yield return Buy(item);
        }

        /// <summary>
        /// An offer of type "Christmas" has its own dialog with two products. The dialog of a
        /// limited offer closes when that offer ends.
        /// </summary>
        public static IEnumerator SpecialOffer(SpecialOfferRow offer, DialogOptions options = DialogOptions.AutoClose)
        {
            var module = GameSystem.FindModule<SpecialOfferModule>();
            var args = module.FindSpecialOfferArgsById(offer.Id);
            var limited = offer.Id == module.GetCurrentLimitedOfferId();
            Dialog dialog;
            if (args != null && args.Type == "Christmas")
                dialog = ChristmasOfferDialog.Show(offer, options);
            else
                dialog = SpecialOfferDialog.Show(offer, options);
            while (!dialog.IsClosed)
            {
                if (limited && !module.IsLimitedOfferOnSale)
                    dialog.Cancel(DialogCancelType.Close);
                yield return WaitFor.Update();
            }
            yield return Buy(dialog);
        }

        /// <summary>
        /// Buys the product a confirmed dialog names in Params["pid"].
        /// </summary>
        private static IEnumerator Buy(Dialog dialog)
        {
            string pid;
            if (!dialog.IsConfirmed || !dialog.Params.TryGetValue("pid", out pid))
                yield break;
            yield return Buy(GameSystem.FindModule<BillingModule>().FindPayItemById(pid));
        }

        private static IEnumerator Buy(PayItemRow item)
        {
            if (item == null)
                yield break;
            yield return WaitFor.Reply(new BillingModule.PurchaseReq { PayItem = item });
        }
    }
}
