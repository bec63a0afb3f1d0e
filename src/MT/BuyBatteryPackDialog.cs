/*
 * Dialog for getting a battery pack: with no packs left it offers a gold purchase at GoldPrice,
 * and below five packs it also offers a bonus ad when one is available, showing the current count
 * and time to the next charge. Show creates and displays it. OnSetup looks up child elements and
 * calls SetupDialog, which caches the count, lays out the buttons and then calls SetupText for
 * title and description. BatteryPack.StateUpdated reruns the full layout when the count changed,
 * and otherwise only the text, which refreshes the countdown. A tutorial arrow points at the ad
 * button until it is first pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using DG.Tweening;
using MT.Common;
using MT.Model;

namespace MT
{
    public class BuyBatteryPackDialog : Dialog
    {
        [Injection] private AdModule adModule;

        protected RectTransform     OkButton;
        protected RectTransform     AdWatchButton;
        protected RectTransform     Description;
        protected RectTransform     ArrowAnchor;

        protected Text              TitleText;
        protected Text              GoldPriceText;
        protected Text              BatteryPackCountText;
        protected Text              DescriptionText;
        /// <summary>
        /// Spawned arrow, or null; also released in OnCleanup.
        /// </summary>
        private GameObject          tutorialArrow;

        private const float         DESCRIPTION_HEIGHT_PER_LINE     = 40.0f;

        /// <summary>
        /// Tutorial key marked cleared when the ad button is pressed while the arrow is showing.
        /// </summary>
        private const string        BATTERY_AD                      = "BATTERY_AD";
        /// <summary>
        /// Rich-text wrapper for the remaining charge time on the description's second line.
        /// </summary>
        private const string        REMAIN_TIME_TEXT                = "<color=#972CD4FF><size=28><b>{0}</b></size></color>";


        /// <summary>
        /// Count cached by SetupDialog; the StateUpdated handler compares against it to choose a
        /// full or text-only refresh.
        /// </summary>
        private int                 batteryPackCount;

        #region Properties
        public override string      PrefabName                      { get { return "UI/BuyBatteryPackDialog"; } }
        public int                  GoldPrice                       { get; protected set; }
        #endregion

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            // These lookups must come before SetupDialog, which writes into these elements.
            OkButton = Tr.FindChildByPath<RectTransform>("OkButton");
            AdWatchButton = Tr.FindChildByPath<RectTransform>("AdWatchButton");
            Description = Tr.FindChildByPath<RectTransform>("Content/Description");
            ArrowAnchor = Tr.FindChildByPath<RectTransform>("ArrowAnchor");

            TitleText = Tr.FindChildByPath<Text>("TitleFrame/TitleText");
            GoldPriceText = Tr.FindChildByPath<Text>("OkButton/GoldValueText");
            BatteryPackCountText = Tr.FindChildByPath<Text>("Content/BatteryPack/BatteryPackCount");
            DescriptionText = Tr.FindChildByPath<Text>("Content/Description");

            this.SetupDialog();

            return true;
        }

        protected override void OnCleanup()
        {
            Smart.Cleanup(ref tutorialArrow);
            base.OnCleanup();
        }

        #region Message Handler
        [Handler("./OkButton")]
        private void Handler_OkButton(InputAssistant.Clicked msg)
        {
            // Only the sound depends on the coin balance; the dialog confirms with Ok in either
            // case.
            if (SyncResources.Coin >= 900)
            {
                SoundModule.PlaySound("PayCoin", 1f, 0f);
            }
            else
            {
                SoundModule.PlaySound("ButtonClick", 1f, 0f);
            }
            
            this.Confirm(DialogConfirmType.Ok);
        }

        [Handler("./AdWatchButton")]
        private void Handler_AdWatchButton(InputAssistant.Clicked msg)
        {
            if (this.tutorialArrow)
            {
                Smart.Cleanup(ref this.tutorialArrow);
                Tutorial.AddCleared(BATTERY_AD);
            }

            // Availability is checked again at click time because it can change after layout; the
            // dialog cancels whether or not an ad was shown.
            var needShowAd = this.batteryPackCount < 5 && this.adModule.IsAvailable(AdKind.BonusBatteryPack);
            if (needShowAd)
            {
                this.adModule.Show(AdKind.BonusBatteryPack);
            }

            this.Cancel(DialogCancelType.Cancel);
        }

        [Handler("./CloseButton")]
        private void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick", 1f, 0f);
            this.Cancel(DialogCancelType.Cancel);
        }

        [Handler]
        private void Handler(BatteryPack.StateUpdated msg)
        {
            // A count change can alter which buttons appear, so everything is rebuilt; otherwise
            // only the countdown text needs updating.
            if (BatteryPack.CurrentCount != this.batteryPackCount)
            {
                this.SetupDialog();
            }
            else
            {
                this.SetupText();
            }
        }
        #endregion

        /// <summary>
        /// By default the dialog closes automatically and cancels on a touch outside it.
        /// </summary>
        public static BuyBatteryPackDialog Show(int goldPrice, DialogOptions options = DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside)
        {
            var dialog = new BuyBatteryPackDialog()
            {
                GoldPrice = goldPrice,
                Options = options
            };
            DialogModule.Show(dialog);

            return dialog;
        }

        #region Private

        private void SetupDialog()
        {
            this.batteryPackCount = BatteryPack.CurrentCount;

            // Gold Buy
            if (this.batteryPackCount == 0)
            {
                // The gold button and price appear only when no packs remain; any count above zero
                // hides it.
                TextExForLocalize.SetText(this.GoldPriceText, GoldPrice.ToString());
                this.OkButton.SetActive(true);
            }
            else
            {
                this.OkButton.SetActive(false);
            }

            // AD
            var needShowAd = this.batteryPackCount < 5 && this.adModule.IsAvailable(AdKind.BonusBatteryPack);
            // The ad button needs both a count below five and an available ad; the ad is preloaded
            // whenever the button is shown.
            this.AdWatchButton.SetActive(needShowAd);
            if (needShowAd)
            {
                this.adModule.Load(AdKind.BonusBatteryPack);

                // Unity's object-to-bool conversion makes this true only while no arrow exists, so
                // reruns of SetupDialog don't spawn a second one.
                if (false == Tutorial.IsCleared(BATTERY_AD) && false == tutorialArrow)
                {
                    tutorialArrow = PrefabPool.Spawn("UI/TutorialArrow", ArrowAnchor, "Arrow");
                    tutorialArrow.SetActive(true);
                    tutorialArrow.transform.RectTransform().anchoredPosition = new Vector2(0f, 0f);
                    tutorialArrow.transform.localRotation = Quaternion.identity;
                    // After the rotation is reset, turning 180 degrees about z flips the arrow's
                    // direction.
                    tutorialArrow.transform.Rotate(Vector3.forward, -180);
                }
            }

            // Pack Count
            TextExForLocalize.SetText(this.BatteryPackCountText, this.batteryPackCount.ToString());

            this.SetupText();
        }

        private void SetupText()
        {
            string title;
            string desc;
            bool needCounting;
            switch (this.batteryPackCount)
            {
                // Five packs counts as full and shows no countdown; any other count, including
                // zero, shows the next-charge text plus the remaining time.
                case 5:
                    title = I18N.GetText("desc_batteryFullTitle");
                    desc = I18N.GetText("desc_batteryFull");
                    needCounting = false;
                    break;
                default:
                    title = I18N.GetText("desc_batteryTitle");
                    desc = I18N.GetText("desc_batteryNext");
                    needCounting = true;
                    break;
            }
            TextExForLocalize.SetText(this.TitleText, title);
            TextExForLocalize.SetText(this.DescriptionText, needCounting
                                                                ? string.Format("{0}\n{1}", desc, string.Format(REMAIN_TIME_TEXT, BatteryPack.GetChargeRemainTimeString()))
                                                                : desc);
            // Height is fixed at two lines, 40 × 2 = 80, in both branches.
            this.Description.sizeDelta = new Vector2(this.Description.sizeDelta.x, DESCRIPTION_HEIGHT_PER_LINE * 2);
        }

        #endregion

    }
}
