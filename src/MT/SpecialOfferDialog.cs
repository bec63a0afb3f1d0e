/*
 * Shows a purchase offer popup for a single offer row. Show stores the offer and options on a new
 * dialog and passes it to DialogModule. OnSetup then finds the child UI elements by path and looks
 * up the offer's args, pay item and store product. From those it fills in either a plain
 * coin-discount layout or a package layout with booster counts. A chore started at the end of
 * setup refreshes the remaining-time text once per game second until no time text comes back. OK
 * records the product id under "pid" and confirms, close cancels, and the in/out animations show
 * and hide a character effect drawn above the dialog canvas.
 */
using DG.Tweening;
using Melvezo;
using MT.Common;
using System.Collections;
using System;
using System.Collections.Generic;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class SpecialOfferDialog : Dialog
    {
        [Injection]
        BillingModule billingModule;

        [Injection]
        SpecialOfferModule specialOfferModule;

        #region Inspector variables

        /// <summary>
        /// Its sortingOrder is read in InAnimation so the character effect can be placed one layer
        /// above the dialog.
        /// </summary>
        [SceneObject("UIRoot/DialogCanvas")]
        readonly Canvas canvas = null;

        Transform titleNormal = null;
        Transform titleBlackFriday = null;
        Text buttonText = null;
        Text timerText = null;

        Transform discountRt = null;
        Text discountCoinText = null;
        Text discountPercentageText = null;
        Transform discountNameRt = null;
        Text discountNameText = null;

        Transform packageRt = null;
        Text packageCoinText = null;
        Text packageDiscountPercentageText = null;
        Transform packageNameRt = null;
        Text packageNameText = null;

        Transform packageBooster1 = null;
        Transform packageBooster2 = null;
        Transform packageBooster3 = null;
        Transform packageBooster4 = null;
        Transform packageBooster5 = null;
        Transform packageBooster6 = null;

        Text packageBooster1Count = null;
        Text packageBooster2Count = null;
        Text packageBooster3Count = null;
        Text packageBooster4Count = null;
        Text packageBooster5Count = null;
        Text packageBooster6Count = null;

        #endregion

        public override string PrefabName => "UI/SpecialOfferDialog";

        /// <summary>
        /// Decides which of the two layouts OnSetup shows; true when the pay item grants at least
        /// one booster.
        /// </summary>
        bool isPackage = false;

        /// <summary>
        /// Set only through Show; OnSetup reads Offer.Id and Offer.ProductId1 right away, so it
        /// must be non-null before setup.
        /// </summary>
        public SpecialOfferRow Offer { get; protected set; }

        #region functions

        protected override bool OnSetup(RectTransform parentTr)
        {
            // Base setup runs first, and every child lookup below goes through Tr.
            base.OnSetup(parentTr);

            // Created here and held in a [Managed] field; the Show and Hide messages in the
            // animations are dispatched to this effect.
            uiCharacterEffect = new UICharacterEffect();
            uiCharacterEffect.Setup();
            
            titleNormal = Tr.FindChildByPath<Transform>("TitleFrame/Title");
            titleBlackFriday = Tr.FindChildByPath<Transform>("TitleFrame/BlackFriday");
            buttonText = Tr.FindChildByPath<Text>("BuyText");
            timerText = Tr.FindChildByPath<Text>("Timer/TimeText");

            discountRt = Tr.FindChildByPath<RectTransform>("Discount");
            discountCoinText = Tr.FindChildByPath<Text>("Discount/Coin/Value");
            discountPercentageText = Tr.FindChildByPath<Text>("Discount/Percent");
            discountNameRt = Tr.FindChildByPath<RectTransform>("Discount/Name");
            discountNameText = Tr.FindChildByPath<Text>("Discount/Name/Text");

            packageRt = Tr.FindChildByPath<RectTransform>("Package");
            packageCoinText = Tr.FindChildByPath<Text>("Package/Coin/Base/Value");
            packageDiscountPercentageText = Tr.FindChildByPath<Text>("Package/Percent");
            packageNameRt = Tr.FindChildByPath<RectTransform>("Package/Name");
            packageNameText = Tr.FindChildByPath<Text>("Package/Name/Text");

            packageBooster1 = Tr.FindChildByPath<RectTransform>("Booster_RNB");
            packageBooster2 = Tr.FindChildByPath<RectTransform>("Booster_Cube");
            packageBooster3 = Tr.FindChildByPath<RectTransform>("Booster_Bomb");
            packageBooster4 = Tr.FindChildByPath<RectTransform>("Booster_Scissors");
            packageBooster5 = Tr.FindChildByPath<RectTransform>("Booster_Hammer");
            packageBooster6 = Tr.FindChildByPath<RectTransform>("Booster_Eraser");

            packageBooster1Count = Tr.FindChildByPath<Text>("Booster_RNB/Num");
            packageBooster2Count = Tr.FindChildByPath<Text>("Booster_Cube/Num");
            packageBooster3Count = Tr.FindChildByPath<Text>("Booster_Bomb/Num");
            packageBooster4Count = Tr.FindChildByPath<Text>("Booster_Scissors/Num");
            packageBooster5Count = Tr.FindChildByPath<Text>("Booster_Hammer/Num");
            packageBooster6Count = Tr.FindChildByPath<Text>("Booster_Eraser/Num");

            // Args are keyed by the offer id, and the other three lookups by ProductId1. args, pay
            // and payArg are dereferenced with no null check below, while toyProduct is allowed to
            // be null.
            var args = specialOfferModule.FindSpecialOfferArgsById(Offer.Id);
            var pay = billingModule.FindPayItemById(Offer.ProductId1);
            var payArg = billingModule.FindPayItemArgsById(Offer.ProductId1);
            var toyProduct = billingModule.FindProductById(Offer.ProductId1);

            // Only the exact type string "blackfriday" switches to the alternate title; any other
            // type shows the normal title.
            bool isBlackFriday = args.Type == "blackfriday";
            titleNormal.SetActive(!isBlackFriday);
            titleBlackFriday.SetActive(isBlackFriday);

            // The store's localized price is used when a product is found; otherwise it falls back
            // to "$" plus the pay item's Price, e.g. Price 4.99 shows "$4.99".
            buttonText.SetText(toyProduct == null ? $"${pay.Price}" : toyProduct.LocalizedPrice);

            // False only when all six booster counts are zero; e.g. Bomb 2 with the rest 0 gives
            // true and the package layout.
            isPackage = !(pay.RocketAndButterfly == 0 &&
                          pay.Bomb == 0 &&
                          pay.Cube == 0 &&
                          pay.Eraser == 0 &&
                          pay.Scissors == 0 &&
                          pay.Hammer == 0);

            // The discount layout shows total coins and the discount as a percentage, e.g.
            // Discount 30 shows "30%".
            if (!isPackage)
            {
                discountRt.SetActive(true);
                packageRt.SetActive(false);

                discountCoinText.SetText($"{pay.TotalCoin}");
                discountPercentageText.SetText($"{payArg.Discount}%");
                // The name row is shown only for a non-empty PackageName, which is assigned as a
                // localization text id on UILocalize rather than written as text.
                discountNameRt.SetActive(!args.PackageName.IsNullOrEmpty());

                if (!args.PackageName.IsNullOrEmpty())
                {
                    UILocalize uiLocalize = discountNameText.GetComponent<UILocalize>();
                    uiLocalize.TextId = args.PackageName;
                }
            }
            else
            {
                discountRt.SetActive(false);
                packageRt.SetActive(true);

                packageCoinText.SetText($"{pay.TotalCoin}");
                packageDiscountPercentageText.SetText($"{payArg.Discount}%");
                packageNameRt.SetActive(!args.PackageName.IsNullOrEmpty());
                if (!args.PackageName.IsNullOrEmpty())
                {
                    UILocalize uiLocalize = packageNameText.GetComponent<UILocalize>();
                    uiLocalize.TextId = args.PackageName;
                }

                // Each booster slot is visible only for a nonzero count, but its count text is
                // always written, e.g. Hammer 3 shows "x3" and a hidden slot still holds "x0".
                packageBooster1.SetActive(pay.RocketAndButterfly != 0);
                packageBooster1Count.SetText($"x{pay.RocketAndButterfly}");
                packageBooster2.SetActive(pay.Cube != 0);
                packageBooster2Count.SetText($"x{pay.Cube}");

                packageBooster3.SetActive(pay.Bomb != 0);
                packageBooster3Count.SetText($"x{pay.Bomb}");
                packageBooster4.SetActive(pay.Scissors != 0);
                packageBooster4Count.SetText($"x{pay.Scissors}");

                packageBooster5.SetActive(pay.Hammer != 0);
                packageBooster5Count.SetText($"x{pay.Hammer}");
                packageBooster6.SetActive(pay.Eraser != 0);
                packageBooster6Count.SetText($"x{pay.Eraser}");
            }

            PopupOpenSound = "PopUpShow02";
            // Kept in a [Managed] field so the running timer is tied to the dialog's lifetime.
            timerChore = Chore.Execute(TimerChore);

            return true;
        }

        [Handler("./" + CommonButton.Names.OkButton)]
        void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            // Carries the product id to whoever handles this dialog's confirmation.
            Params.Add("pid", Offer.ProductId1);
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./" + CommonButton.Names.CloseButton)]
        void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Cancel(DialogCancelType.Cancel);
        }

        [Handler("./" + CommonButton.Names.NoticeKRButton)]
        void Handler_NoticeKRButton(InputAssistant.Clicked msg)
        {
            Application.OpenURL("https://m.publisher.example/terms/60");
        }

        [Managed]
        Chore timerChore = null;

        [Managed]
        UICharacterEffect uiCharacterEffect;

        #endregion

        #region static functions

        /// <summary>
        /// The object initializer sets Offer and Options before DialogModule.Show, so the offer is
        /// in place when OnSetup reads it.
        /// </summary>
        public static SpecialOfferDialog Show(SpecialOfferRow offer, DialogOptions options = DialogOptions.AutoClose)
        {
            SpecialOfferDialog dialog = new SpecialOfferDialog()
            {
                Offer = offer,
                Options = options
            };
            DialogModule.Show(dialog);
            return dialog;
        }

        #endregion

        protected override IEnumerator InAnimation()
        {
            // Forces the left character on with a looping suggest animation, keeps the right one
            // off, and sorts it one above the dialog canvas.
            new UICharacterEffect.Show()
            {
                ShowLeftForce = true,
                ShowRight = false,
                SortingOrder = canvas.sortingOrder + 1,
                LeftAnimation = CharacterAnimation.AnimType.Suggest_Loop
            }.Dispatch();

            yield return base.InAnimation();
        }

        protected override IEnumerator OutAnimation()
        {
            // The character is hidden before the base out animation plays.
            new UICharacterEffect.Hide().Dispatch();

            yield return base.OutAnimation();
        }

        /// <summary>
        /// Activates the timer text, then calls UpdateTime once per game second; the loop ends the
        /// first time UpdateTime returns false, leaving "00:00" on screen.
        /// </summary>
        private IEnumerator TimerChore()
        {
            timerText.SetActive(true);
            while (true)
            {
                if (!UpdateTime())
                {
                    yield break;
                }
                yield return WaitFor.GameSeconds(1.0f);
            }
        }

        private bool UpdateTime()
        {
            // Uses the limited-offer countdown when this offer is the module's current limited
            // offer, and the special-offer countdown otherwise; a null or empty text means time
            // has run out.
            string textKey = Offer.Id == specialOfferModule.GetCurrentLimitedOfferId() ? specialOfferModule.GetLimitedOfferRemainTimeText() : specialOfferModule.GetSpecialOfferRemainTimeText();
            if (!textKey.IsNullOrEmpty())
            {
                timerText.SetText(textKey);
                return true;
            }
            timerText.SetText("00:00");
            return false;
        }
    }
}
