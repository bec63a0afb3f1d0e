/*
 * Shows one of three boosters, chosen by Index, with its coin price on the OK button, and runs the
 * purchase flow when OK is pressed. Show stores the index and options before handing the dialog to
 * DialogModule, because OnSetup and Price read Index. The protected generic Show lets a subclass
 * go the same way with its own instance.
 */
using System.Collections;
using Melvezo;
using MT.Common;
using MT.Protocol;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Offers a pre-stage booster (index 0..2) for coins. OK confirms at once when one is in
    /// stock, else buys one and confirms; short of coins it cancels and opens the coin shop.
    /// </summary>
    public class BoosterBuyDialog : Dialog
    {
        /// <summary>
        /// Positions match Index: 0 is rocket and butterfly, 1 is cube, 2 is bomb. The
        /// Content/Booster0..2 children and the three prices follow the same order.
        /// </summary>
        private static readonly PurchaseKind[] KINDS = { PurchaseKind.BoosterRocketAndButterfly, PurchaseKind.BoosterCube, PurchaseKind.BoosterBomb };

        protected int Index;

        public override string PrefabName { get { return "UI/BoosterBuyDialog"; } }

        protected int Price
        {
            // Any Index other than 0 or 1 falls through to the third price; for example, Index 2
            // gives Booster3Price.
            get { return Index == 0 ? BoosterOptions.Booster1Price : Index == 1 ? BoosterOptions.Booster2Price : BoosterOptions.Booster3Price; }
        }

        protected override bool OnSetup(RectTransform parentTr)
        {
            if (!base.OnSetup(parentTr))
                return false;
            for (int i = 0; i < KINDS.Length; i++)
                Tr.FindChildByPath<RectTransform>("Content/Booster" + i).SetActive(i == Index);
            Tr.FindChildByPath<Text>("OkButton/GoldValueText").SetText(Price.ToString());
            return true;
        }

        [Handler("./OkButton", ChoreScheme.Single)]
        private IEnumerator Handler_OkButton(InputAssistant.Clicked msg)
        {
            // Clicks are ignored while the dialog is not interactable.
            if (!IsInteractable)
                yield break;
            SoundModule.PlaySound("ButtonClick");
            if (0 < SyncResources.BoosterIndexToCount(Index))
            {
                Confirm(DialogConfirmType.Ok);
                yield break;
            }
            if (SyncResources.Coin < Price)
            {
                Cancel(DialogCancelType.Cancel);
                yield return DialogSequence.PurchaseCoin(true, null, DialogOptions.AutoCloseChildDialog);
                yield break;
            }
            // Input is blocked while the purchase is awaited and allowed again before its result
            // is read. A failed buy therefore leaves the dialog open and usable, without
            // confirming.
            InputBlockModule.Block();
            var purchase = PurchaseHelper.WaitForPurchaseReturn(KINDS[Index]);
            yield return purchase;
            InputBlockModule.Allow();
            if (purchase.Value)
                Confirm(DialogConfirmType.Ok);
        }

        [Handler("./CloseButton")]
        private void Handler_CloseButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Cancel(DialogCancelType.Close);
        }

        public static BoosterBuyDialog Show(int index, DialogOptions options = DialogOptions.AutoClose)
        {
            return Show(new BoosterBuyDialog(), index, options);
        }

        protected static T Show<T>(T dialog, int index, DialogOptions options) where T : BoosterBuyDialog
        {
            dialog.Index = index;
            dialog.Options = options;
            DialogModule.Show(dialog);
            return dialog;
        }
    }
}
