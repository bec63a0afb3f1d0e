/*
 * Shows the piggy bank dialog from the values passed to Show: the minimum, maximum and current
 * amounts, a product id, the price text and a progress-bar flag. OnSetup looks up the widgets and
 * starts a timer chore. It then derives the button lock, the button label, the arrow labels and
 * position, and which of three step panels and descriptions is visible, all from those values.
 * InAnimation sets the bar fill. The timer chore polls piggyBankModule every game second and stops
 * once no remaining-time text comes back.
 */
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using DestMath;
using System.Collections;

namespace MT
{
    public class BuyPiggyBankDialog : Dialog
    {
        /// <summary>
        /// Queried once per second by UpdateTime for the remaining-time string.
        /// </summary>
        [Injection] PiggyBankModule piggyBankModule;
        [SceneObject("UIRoot/DialogCanvas")]
        private Canvas canvas;

        Transform titleA;
        Transform titleB;
        Button okButton;
        UIEffect okButtonEffect;
        Transform okButtonLockTr;
        Transform spacerTr;
        Text buttonText;
        RectTransform progress;
        Text arrow1Text;
        Text arrow2Text;
        Text arrow3Text;
        RectTransform arrow2;
        Image fill;
        Text coinNum;
        RectTransform savedMoney;
        Text savedMoneyText;
        Transform timerTr;
        Text timerText;
        Text description;
        Transform step1;
        Transform step2;
        Transform step3;

        /// <summary>
        /// Started in OnSetup; it ends by itself as soon as UpdateTime returns false.
        /// </summary>
        [Managed]
        Chore timerChore;


        public override string PrefabName { get { return "UI/BuyPiggyBankDialog"; } }
        /// <summary>
        /// MinValue, MaxValue and CurValue drive the lock, the step panels, the arrow labels and
        /// the fill; they are set only through Show.
        /// </summary>
        public int MinValue { get; protected set; }
        public int MaxValue { get; protected set; }
        public int CurValue { get; protected set; }
        public string ProductId { get; protected set; }
        public string Price { get; protected set; }
        public bool ShowProgressBar { get; protected set; }

        [Managed] private UICharacterEffect uiCharacterEffect;
        #region Initialize/Cleanup
        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            uiCharacterEffect = new UICharacterEffect();
            uiCharacterEffect.Setup();

            titleA              = Tr.FindChildByPath<Transform>("Title2");
            titleB              = Tr.FindChildByPath<Transform>("Title");
            okButton            = Tr.FindChildByPath<Button>("OkButton");
            okButtonEffect      = Tr.FindChildByPath<UIEffect>("OkButton");
            okButtonLockTr      = Tr.FindChildByPath<Transform>("OkButton/Lock");
            spacerTr            = Tr.FindChildByPath<Transform>("OkButton/Spacer1");
            buttonText          = Tr.FindChildByPath<Text>("OkButton/GoldValueText");
            progress            = Tr.FindChildByPath<RectTransform>("Progress");
            arrow1Text          = Tr.FindChildByPath<Text>("Progress/Arrow1/Text");
            arrow2Text          = Tr.FindChildByPath<Text>("Progress/Arrow2/Text");
            arrow3Text          = Tr.FindChildByPath<Text>("Progress/Arrow3/Text");
            arrow2              = Tr.FindChildByPath<RectTransform>("Progress/Arrow2");
            savedMoney          = Tr.FindChildByPath<RectTransform>("SavedMoney");
            savedMoneyText      = Tr.FindChildByPath<Text>("SavedMoney/CoinNum");
            fill                = Tr.FindChildByPath<Image>("Progress/Fill Area/Fill");
            coinNum             = Tr.FindChildByPath<Text>("Progress/CoinNum");
            timerTr             = Tr.FindChildByPath<Transform>("Timer");
            timerText           = Tr.FindChildByPath<Text>("Timer/TimeText");
            description         = Tr.FindChildByPath<Text>("Description");
            step1               = Tr.FindChildByPath<Transform>("Step1");
            step2               = Tr.FindChildByPath<Transform>("Step2");
            step3               = Tr.FindChildByPath<Transform>("Step3");

            timerChore = Chore.Execute(TimerChore);

            // Each title shows only for its matching product id; any other id leaves both titles
            // hidden.
            titleA.SetActive(ProductId == "com.cyletix.melvezo.runwaystory_0041_piggybank");
            titleB.SetActive(ProductId == "com.cyletix.melvezo.runwaystory_0042_piggybank");

            // The button locks when something is saved but the amount is below the minimum. With
            // Min 500, Cur 300 locks, while Cur 0 or Cur 500 does not. Locking disables the Button
            // component, enables the UIEffect and lock icon, and hides the spacer.
            bool showLock = (CurValue != 0 && CurValue < MinValue);
            okButton.enabled = !showLock;
            okButtonEffect.enabled = showLock;
            okButtonLockTr.SetActive(showLock);
            spacerTr.SetActive(!showLock);

            // With nothing saved the button shows the OK text; otherwise it shows the purchase
            // text followed by Price.
            buttonText.SetText(CurValue == 0 ? Model.I18N.GetText("btn_ok") : Model.I18N.GetText("btn_purchsePiggy") + " " + Price);
            arrow1Text.SetText("0");
            // The format adds group separators from the current culture and keeps at least one
            // digit, so 0 prints as 0.
            arrow2Text.SetText(MinValue.ToString("###,##0"));
            arrow3Text.SetText(MaxValue.ToString("###,##0"));

            // Eases the min/max fraction with the same curve the fill uses, then subtracts 0.5 to
            // move it from the 0..1 range to -0.5..0.5 before scaling by the bar width. For
            // example, an eased 0.7 places the arrow 0.2 bar widths along X.
            float arrow2Pos = PiggyBankModule.PiggyBarEase(((float)MinValue / (float)MaxValue), ((float)MinValue / (float)MaxValue)) - 0.5f;
            arrow2.anchoredPosition = new Vector2(arrow2Pos * progress.rect.width, arrow2.anchoredPosition.y);
            coinNum.SetText(CurValue.ToString("###,##0"));
            savedMoneyText.SetText(CurValue.ToString("###,##0"));

            progress.SetActive(ShowProgressBar);
            savedMoney.SetActive(!ShowProgressBar);

            // Example with Min 500 and Max 1000: Cur 300 shows step1, 700 shows step2 and 1000
            // shows step3. The description follows the active step and falls back to the step3
            // text whenever neither step1 nor step2 is active.
            step1.SetActive(CurValue < MinValue);
            step2.SetActive(MinValue <= CurValue && CurValue < MaxValue);
            step3.SetActive(CurValue == MaxValue);
            description.SetText(step1.GetActiveSelf() ? Model.I18N.GetText("desc_piggyBank_step1") : (step2.GetActiveSelf() ? Model.I18N.GetText("desc_piggyBank_step2") : Model.I18N.GetText("desc_piggyBank_step3")));

            return true;
        }
        #endregion

        #region Predefined Handlers
        [Handler("./OkButton")]
        void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./CloseButton")]
        void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Cancel(DialogCancelType.Cancel);
        }

        /// <summary>
        /// Blocks town canvas input while the guide dialog is open and unblocks it after
        /// WaitForClose returns; the guide text is formatted with MinValue and MaxValue.
        /// </summary>
        [Handler("./GuideButton", ChoreScheme.Single)]
        IEnumerator Handler_GuideButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            TownCanvasController.SetBlockStatus(true);
            var dialog = ImagePrefabDialog.Show("UI/PiggyBankDescDialog", DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside | DialogOptions.ChildDialog);
            var t = dialog.Tr.FindChildByPath<Text>("GuideText/Text");
            t.SetText(string.Format(Model.I18N.GetText("desc_piggybank_4"), MinValue, MaxValue));
            yield return dialog.WaitForClose();
            TownCanvasController.SetBlockStatus(false);
        }

        [Handler("./NoticeKRButton")]
        void Handler_NoticeKRButton(InputAssistant.Clicked msg)
        {
            // Opens a fixed external page through Application.OpenURL.
            Application.OpenURL("https://terms.example/terms/60");
        }
        #endregion

        #region Utilities
        /// <summary>
        /// The values are set in the initializer before DialogModule.Show receives the dialog, and
        /// OnSetup derives its whole layout from them.
        /// </summary>
        public static BuyPiggyBankDialog Show(int minValue, int maxValue, int curValue, string productId, string price, bool showProgressBar, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new BuyPiggyBankDialog
            {
                MinValue = minValue,
                MaxValue = maxValue,
                CurValue = curValue,
                ProductId = productId,
                Price = price,
                ShowProgressBar = showProgressBar,
                Options = options
            };
            DialogModule.Show(dialog);
            return dialog;
        }
        #endregion

        #region Animation
        protected override IEnumerator InAnimation()
        {
            new UICharacterEffect.Show()
            {
                ShowLeftForce = true,
                ShowRight = false,
                SortingOrder = canvas.sortingOrder + 1,
                LeftAnimation = CharacterAnimation.AnimType.Suggest_Loop
            }.Dispatch();
            Tr.SetActive(true);
            // Sets the fill from the current amount, eased with the min/max fraction as the second
            // argument, just before the base animation plays.
            fill.fillAmount = PiggyBankModule.PiggyBarEase(((float)CurValue / (float)MaxValue), ((float)MinValue / (float)MaxValue));
            yield return base.InAnimation();
        }

        protected override IEnumerator OutAnimation()
        {
            new UICharacterEffect.Hide().Dispatch();
            yield return base.OutAnimation();
        }
        #endregion

        #region Timer
        private IEnumerator TimerChore()
        {
            // The timer panel is shown before the first update and stays visible even after the
            // chore ends with empty text.
            timerTr.SetActive(true);

            while (true)
            {
                if(!UpdateTime())
                {
                    yield break;
                }

                yield return WaitFor.GameSeconds(1.0f);
            }
        }

        bool UpdateTime()
        {
            // Returns true while there is text to show; null or empty clears the label and returns
            // false, which ends TimerChore.
            var remainTime = piggyBankModule.GetRemainTimeText();

            if (remainTime.IsNullOrEmpty() == false)
            {
                timerText.SetText(remainTime);
                return true;
            }
            else
            {
                timerText.SetText(string.Empty);
                return false;
            }

        }
        #endregion
    }
}
