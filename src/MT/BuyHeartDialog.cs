/*
 * Shows the heart dialog built from the current Heart state. SetupDialog takes a snapshot of
 * Heart.CurrentState, shows or hides the gold purchase, ad and heart-count widgets from it, and
 * fills the title and description. Heart.StateUpdated messages either rebuild the whole dialog
 * when the count or infinite status changed, or only refresh the text so the remaining-time line
 * keeps updating. The send, request, ad and close buttons set Order before cancelling, so code
 * holding the instance returned by Show can read the chosen action after the dialog closes. The
 * tutorial arrow spawned during setup is released either when the ad button is tapped or in
 * OnCleanup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Melvezo;
using MT.Model;
using DestMath;
using MT.Common;

namespace MT
{
    public class BuyHeartDialog : Dialog
    {
        /// <summary>
        /// Checked for BonusHeart ad availability twice: when the dialog is laid out, and again
        /// when the ad button is tapped.
        /// </summary>
        [Injection] AdModule adModule;                         // 광고체크

        /// <summary>
        /// Its sortingOrder is read in InAnimation to place the character effect one order above
        /// the dialog canvas.
        /// </summary>
        [SceneObject("UIRoot/DialogCanvas")]
        private Canvas canvas;

        /// <summary>
        /// The description box height is this value times a line count; both text setups use two
        /// lines, which gives 80.
        /// </summary>
        const float DESCRIPTION_HEIGHT_PER_LINE = 40.0f;
        /// <summary>
        /// Wraps the remaining-time string in rich-text color, size and bold tags; {0} receives the
        /// time text.
        /// </summary>
        const string REMAIN_TIME_TEXT = "<color=#972CD4FF><size=28><b>{0}</b></size></color>";


        public override string PrefabName { get { return "UI/BuyHeartDialog"; } }
        /// <summary>
        /// Set only through Show, and written to the price label whenever the purchase button is
        /// shown.
        /// </summary>
        public int GoldPrice { get; protected set; }

        #region Widgets
        protected RectTransform         OkButton;
        protected RectTransform         AdWatchButton;
        protected RectTransform         PlayButton;
        protected RectTransform         SendButton;
        protected RectTransform         RequestButton;
        protected RectTransform         Description;
        protected RectTransform         HeartImage;
        protected RectTransform         InfiniteHeartImage;
        protected RectTransform         ArrowAnchor;
        protected Text                  TitleText;
        protected Text                  GoldPriceText;
        protected Text                  HeartCountText;
        protected Text                  DescriptionText;
        #endregion

        /// <summary>
        /// Snapshot of Heart.CurrentState taken in SetupDialog; the StateUpdated handler compares
        /// the live state against it to choose between a full rebuild and a text-only refresh.
        /// </summary>
        private Heart.State             heartState;
        /// <summary>
        /// Starts as None in OnSetup and is overwritten by the send, request, ad and close buttons
        /// just before Cancel.
        /// </summary>
        public HeartTransfer.Order      Order           { get; protected set; }

        [Managed] private UICharacterEffect uiCharacterEffect;
        /// <summary>
        /// Null while no arrow exists; SetupDialog checks for null so that repeated setups do not
        /// spawn a second arrow.
        /// </summary>
        private GameObject tutorialArrow;
        const string HEART_AD = "HEART_AD";

        #region Initialize/Cleanup
        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            uiCharacterEffect = new UICharacterEffect();
            uiCharacterEffect.Setup();

            // Reset so that a dialog closed without pressing send or request reports None.
            Order = HeartTransfer.Order.None;

            // All widget lookups must come before SetupDialog, which reads and toggles these
            // references immediately.
            OkButton                = Tr.FindChildByPath<RectTransform>("OkButton");
            AdWatchButton           = Tr.FindChildByPath<RectTransform>("AdWatchButton");
            PlayButton              = Tr.FindChildByPath<RectTransform>("PlayButton");
            SendButton              = Tr.FindChildByPath<RectTransform>("SendButton");
            RequestButton           = Tr.FindChildByPath<RectTransform>("RequestButton");
            Description             = Tr.FindChildByPath<RectTransform>("Content/Description");
            HeartImage              = Tr.FindChildByPath<RectTransform>("Content/Heart/Image");
            InfiniteHeartImage      = Tr.FindChildByPath<RectTransform>("Content/Heart/ImageAlter");
            ArrowAnchor             = Tr.FindChildByPath<RectTransform>("ArrowAnchor");
            TitleText               = Tr.FindChildByPath<Text>("TitleFrame/TitleText");
            GoldPriceText           = Tr.FindChildByPath<Text>("OkButton/GoldValueText");
            HeartCountText          = Tr.FindChildByPath<Text>("Content/Heart/HeartCount");
            DescriptionText         = Tr.FindChildByPath<Text>("Content/Description");

            // 버튼 세팅
            SetupDialog();

            return true;
        }

        protected override void OnCleanup()
        {
            // Releases the arrow if the ad button was never tapped, before the base cleanup runs.
            Melvezo.Smart.Cleanup(ref tutorialArrow);
            base.OnCleanup();
        }

        #endregion

        #region Predefined Handlers
        [Handler("./OkButton")]
        void Handler_OkButton(InputAssistant.Clicked msg)
        {
            // Chooses the sound by comparing SyncResources.Coin with 900; in both cases the dialog
            // then confirms with Ok.
            if (SyncResources.Coin >= 900)
            {
                SoundModule.PlaySound("PayCoin");
            }
            else
            {
                SoundModule.PlaySound("ButtonClick");
            }
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./AdWatchButton")]
        void Handler_AdWatchButton(InputAssistant.Clicked msg)
        {
            // The first tap while the arrow is up removes it and records HEART_AD as cleared, so
            // later SetupDialog calls no longer spawn it.
            if (tutorialArrow)
            {
                Melvezo.Smart.Cleanup(ref tutorialArrow);
                Tutorial.AddCleared(HEART_AD);
            }

            // Re-evaluates the same condition SetupDialog used, because heart state or ad
            // availability may have changed while the dialog was open; the dialog closes with
            // Order None whether or not the ad is shown.
            var show = !heartState.InfiniteStatus && heartState.Count < 5 && adModule.IsAvailable(AdKind.BonusHeart);

            if(show)
            {
                adModule.Show(AdKind.BonusHeart);
            }

            Order = HeartTransfer.Order.None;
            Cancel(DialogCancelType.Cancel);
        }

        [Handler("./PlayButton")]
        void Handler_PlayButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            new PlayStageMenu.PlayCurrentStageCall().Dispatch();
            Cancel(DialogCancelType.Cancel);
        }

        [Handler("./SendButton")]
        void Handler_SendButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            // The dialog is cancelled rather than confirmed, so the chosen action is reported only
            // through Order.
            Order = HeartTransfer.Order.Send;
            Cancel(DialogCancelType.Cancel);
        }

        [Handler("./RequestButton")]
        void Handler_RequestButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Order = HeartTransfer.Order.Request;
            Cancel(DialogCancelType.Cancel);
        }

        [Handler("./CloseButton")]
        void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Order = HeartTransfer.Order.None;
            Cancel(DialogCancelType.Cancel);
        }
        #endregion

        #region CustomHandlers
        [Melvezo.Handler]
        void Handler(Heart.StateUpdated msg)
        {
            // Example: a count going from 2 to 3 rebuilds the buttons and images through
            // SetupDialog. An update with the same count and infinite flag only rewrites the text,
            // so the remaining-time string refreshes.
            if (Heart.CurrentState.Count != heartState.Count || Heart.CurrentState.InfiniteStatus != heartState.InfiniteStatus)
            {
                SetupDialog();
            }
            else if (heartState.InfiniteStatus)
            {
                SetupInifiniteHeartText();
            }
            else
            {
                SetupHeartText();
            }
        }
        #endregion

        #region Utilities
        /// <summary>
        /// The properties are set in the initializer, before DialogModule.Show receives the dialog;
        /// the returned instance lets the caller read Order after the dialog closes.
        /// </summary>
        public static BuyHeartDialog Show(int goldPrice, DialogOptions options=DialogOptions.AutoClose|DialogOptions.CancelWhenTouchOutside)
        {
            var dialog = new BuyHeartDialog
            {
                GoldPrice = goldPrice,
                Options = options
            };
            DialogModule.Show(dialog);
            return dialog;
        }
        #endregion

        protected override IEnumerator InAnimation()
        {
            // Shows only the left character, looping the Suggest animation, one sorting order
            // above the dialog canvas, and then runs the base animation.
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
            new UICharacterEffect.Hide().Dispatch();
            yield return base.OutAnimation();
        }

        #region Private Methods
        /// <summary>
        /// 다이얼로그를 셋업한다.
        /// </summary>
        void SetupDialog()
        {
            // The snapshot is refreshed on every rebuild, so the StateUpdated handler always
            // compares against the state this layout was built from.
            heartState      = Heart.CurrentState;

            HeartImage.SetActive(!heartState.InfiniteStatus);
            InfiniteHeartImage.SetActive(heartState.InfiniteStatus);

            // 구입버튼이 보이는 상태.
            if (!heartState.InfiniteStatus && heartState.Count == 0)
            {
                // The gold purchase button appears only when hearts are not infinite and the count
                // is 0; a count of 1 hides it.
                GoldPriceText.SetText(GoldPrice.ToString());
                OkButton.SetActive(true);
            }
            else
            {
                OkButton.SetActive(false);
            }

            // 동영상보기 버튼을 활성화 시킨다.
            var show = !heartState.InfiniteStatus && heartState.Count < 5 && adModule.IsAvailable(AdKind.BonusHeart);
            // The ad button shows when hearts are not infinite, the count is below 5 and a
            // BonusHeart ad is available; showing the button also starts loading that ad.
            AdWatchButton.SetActive(show);
            if (show)
            {
                adModule.Load(AdKind.BonusHeart);
                if (!Tutorial.IsCleared(HEART_AD) && tutorialArrow == null)
                {
                    tutorialArrow = PrefabPool.Spawn("UI/TutorialArrow", ArrowAnchor, "Arrow");
                    tutorialArrow.SetActive(true);
                    // Places the arrow at the anchor origin, resets its rotation and then turns it
                    // 180 degrees about Z, so the final orientation does not depend on any
                    // rotation left on the pooled object.
                    tutorialArrow.transform.RectTransform().anchoredPosition = new Vector2(0.0f, 0.0f);
                    tutorialArrow.transform.localRotation = Quaternion.identity;
                    tutorialArrow.transform.Rotate(Vector3.forward, -180.0f);
                }
            }


            // The play button is hidden on every setup.
            PlayButton.SetActive(false);

            // 하트 개수 갱신
            HeartCountText.SetText(heartState.Count.ToString());
            // The count text is hidden while hearts are infinite, although its value is still
            // written.
            HeartCountText.gameObject.SetActive(!heartState.InfiniteStatus);

            if(heartState.InfiniteStatus)
            {
                SetupInifiniteHeartText();
            }
            else
            {
                SetupHeartText();
            }
        }


        void SetupInifiniteHeartText()
        {
            TitleText.SetLocalizedText("desc_heartUnlimitedTitle");
            // Builds two lines: the unlimited description, then the timer label with the infinite
            // remaining time wrapped by REMAIN_TIME_TEXT.
            DescriptionText.SetText(string.Format("{0}\n{1}: {2}", I18N.GetText("desc_heartUnlimited"), I18N.GetText("dialog_timerLeft"), string.Format(REMAIN_TIME_TEXT, Heart.GetInfiniteRemainTimeString())));
            
            Description.sizeDelta = new Vector2(Description.sizeDelta.x, DESCRIPTION_HEIGHT_PER_LINE * 2.0f);

        }

        void SetupHeartText()
        {
            string title;
            string description;
            bool showTimer;

            // A count of 5 selects the full texts with no timer; any other count shows the
            // next-heart text with the charge remaining time on a second line.
            switch (heartState.Count)
            {
                case 5:
                    title = I18N.GetText("desc_heartFullTitle");
                    description = I18N.GetText("desc_heartFull");
                    showTimer = false;
                    break;
                default:
                    title = I18N.GetText("desc_heartTitle");
                    description = I18N.GetText("desc_heartNext");
                    showTimer = true;
                    break;
            }
            TitleText.SetText(title);
            DescriptionText.SetText(showTimer ? string.Format("{0}\n{1}", description, string.Format(REMAIN_TIME_TEXT, Heart.GetChargeRemainTimeString())) : description);
            
            // The height stays at two lines even when the timer line is left out.
            Description.sizeDelta = new Vector2(Description.sizeDelta.x, DESCRIPTION_HEIGHT_PER_LINE * 2.0f);
        }

        #endregion
    }
}
