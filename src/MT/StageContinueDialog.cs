/*
 * Shows the continue prompt after a stage is lost. Show copies the continue gold cost, the first
 * two objective results, the bonus boosters, the play info and the ad flag into a new dialog.
 * OnSetup picks the hard or normal prefab from the play info, then fills in the objectives, up to
 * three bonus booster icons and the buttons. OK confirms directly, and the ad button plays a
 * level-continue ad and confirms with AD_WATCHED set only if the ad succeeds, which callers read
 * through IsAdWatched. Close first checks whether quitting would cost progress in an active event:
 * if so, the first press shows an info bubble and a later press, made while the bubble is visible,
 * cancels.
 */
using DG.Tweening;
using Melvezo;
using MT.Common;
using System.Collections;
using System.Collections.Generic;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class StageContinueDialog : Dialog
    {
        [Injection]
        protected NonstopEventDataManager nonstopEventDataManager = null;

        [Injection]
        protected EventManagerModule eventManagerModule = null;

        [Injection]
        protected StageData stageData = null;

        [Injection]
        protected AdModule adModule = null;

        /// <summary>
        /// Tutorial key that tracks whether the ad-button arrow has been dismissed.
        /// </summary>
        private const string CONTINUE_AD = "CONTINUE_AD";
        /// <summary>
        /// Params key that IsAdWatched checks; it is only written after a successful ad.
        /// </summary>
        private const string AD_WATCHED = "AD_WATCHED";

        /// <summary>
        /// Created with the dialog; OnSetup calls Setup on it and OnCleanup calls Cleanup.
        /// </summary>
        private InfoBubble infoBubble = new InfoBubble();

        /// <summary>
        /// Backed by prefabName, which OnSetup assigns just before calling base.OnSetup, so the
        /// chosen name is already in place when base setup runs.
        /// </summary>
        public override string PrefabName => prefabName;
        string prefabName;

        /// <summary>
        /// Shown as-is on the OK button text.
        /// </summary>
        public int ContinueGold { get; protected set; }

        protected Text GoldValueText;
        protected RectTransform Objective1Tr;
        protected Image Objective1Image;
        protected RectTransform Objective1CompletedMark;
        protected RectTransform Objective1CountBg;
        protected Text Objective1CountText;
        protected RectTransform Objective2Tr;
        protected Image Objective2Image;
        protected RectTransform Objective2CompletedMark;
        protected RectTransform Objective2CountBg;
        protected Text Objective2CountText;

        protected RectTransform BonusPlusTr;
        protected RectTransform BonusBooster1Tr;
        protected Image BonusBooster1Image;
        protected RectTransform BonusBooster2Tr;
        protected Image BonusBooster2Image;
        protected RectTransform BonusBooster3Tr;
        protected Image BonusBooster3Image;

        protected RectTransform OkButtonTr;
        protected RectTransform AdWatchButtonTr;

        protected RectTransform ArrowAnchor;
        private GameObject tutorialArrow;

        /// <summary>
        /// This and the five properties after it are filled by Show from summary.Results[0] and
        /// Results[1].
        /// </summary>
        public ObjectiveInfo Objective1 { get; protected set; }

        public bool Objective1Completed { get; protected set; }

        public int Objective1Count { get; protected set; }

        public ObjectiveInfo Objective2 { get; protected set; }

        public bool Objective2Completed { get; protected set; }

        public int Objective2Count { get; protected set; }

        /// <summary>
        /// May be null or hold fewer than three entries; only the first three are ever shown.
        /// </summary>
        public BoosterType[] BonusBoosters { get; protected set; }

        public StagePlayInfo PlayInfo { get; protected set; }

        /// <summary>
        /// The caller's permission for the ad option; the ad button also needs the ad module checks
        /// in OnSetup.
        /// </summary>
        public bool AdAvailable { get; protected set; }

        protected override bool OnSetup(RectTransform parentTr)
        {
            // A difficult stage selects the hard variant of the prefab; every other stage uses the
            // normal one.
            prefabName = PlayInfo.IsDifficultStage() ? "UI/HardStageContinueDialog" : "UI/StageContinueDialog";
            base.OnSetup(parentTr);
            GoldValueText = Tr.FindChildByPath<Text>("OkButton/GoldValueText");
            Objective1Tr = Tr.FindChildByPath<RectTransform>("ObjectiveGroup/Objective1");
            Objective1Image = Objective1Tr.GetComponent<Image>();
            Objective1CompletedMark = Objective1Tr.FindChildByName<RectTransform>("CompletedMark");
            Objective1CountBg = Objective1Tr.FindChildByName<RectTransform>("Count");
            Objective1CountText = Objective1CountBg.FindChildByName<Text>("Text");
            Objective2Tr = Tr.FindChildByPath<RectTransform>("ObjectiveGroup/Objective2");
            Objective2Image = Objective2Tr.GetComponent<Image>();
            Objective2CompletedMark = Objective2Tr.FindChildByName<RectTransform>("CompletedMark");
            Objective2CountBg = Objective2Tr.FindChildByName<RectTransform>("Count");
            Objective2CountText = Objective2CountBg.FindChildByName<Text>("Text");

            BonusPlusTr = Tr.FindChildByPath<RectTransform>("BonusGroup/BonusPlus");
            BonusBooster1Tr = Tr.FindChildByPath<RectTransform>("BonusGroup/BonusBoosterGroup/BonusBooster1");
            BonusBooster1Image = BonusBooster1Tr.FindChildByName<Image>("BoosterImage");
            BonusBooster2Tr = Tr.FindChildByPath<RectTransform>("BonusGroup/BonusBoosterGroup/BonusBooster2");
            BonusBooster2Image = BonusBooster2Tr.FindChildByName<Image>("BoosterImage");
            BonusBooster3Tr = Tr.FindChildByPath<RectTransform>("BonusGroup/BonusBoosterGroup/BonusBooster3");
            BonusBooster3Image = BonusBooster3Tr.FindChildByName<Image>("BoosterImage");

            OkButtonTr = Tr.FindChildByPath<RectTransform>("OkButton");
            AdWatchButtonTr = Tr.FindChildByPath<RectTransform>("AdWatchButton");
            ArrowAnchor = Tr.FindChildByPath<RectTransform>("ArrowAnchor");

            GoldValueText.SetText($"{ContinueGold}");
            // An objective of type None hides its whole slot. A completed objective shows the mark
            // instead of the count, e.g. one not completed with RemainCount 5 shows "5".
            if (Objective1.ObjectiveType != ObjectiveType.None)
            {
                Objective1Tr.SetActive(true);
                Objective1Image.sprite = Objective.GetSprite(Objective1);
                Objective1CompletedMark.SetActive(Objective1Completed);
                Objective1CountBg.SetActive(!Objective1Completed);
                if (!Objective1Completed)
                {
                    Objective1CountText.SetText($"{Objective1Count}");
                }
            }
            else
            {
                Objective1Tr.SetActive(false);
            }

            if (Objective2.ObjectiveType != ObjectiveType.None)
            {
                Objective2Tr.SetActive(true);
                Objective2Image.sprite = Objective.GetSprite(Objective2);
                Objective2CompletedMark.SetActive(Objective2Completed);
                Objective2CountBg.SetActive(!Objective2Completed);
                if (!Objective2Completed)
                {
                    Objective2CountText.SetText($"{Objective2Count}");
                }
            }
            else
            {
                Objective2Tr.SetActive(false);
            }

            // The plus sign appears once there is at least one booster, and slot i is shown when
            // Length exceeds i, e.g. Length 2 shows slots 1 and 2 and hides slot 3.
            BonusPlusTr.SetActive(BonusBoosters != null && BonusBoosters.Length > 0);
            if (BonusBoosters != null && BonusBoosters.Length > 0)
            {
                BonusBooster1Tr.SetActive(true);
                BonusBooster1Image.sprite = GetBoosterSprite(BonusBoosters[0]);
            }
            else
            {
                BonusBooster1Tr.SetActive(false);
            }
            if (BonusBoosters != null && BonusBoosters.Length > 1)
            {
                BonusBooster2Tr.SetActive(true);
                BonusBooster2Image.sprite = GetBoosterSprite(BonusBoosters[1]);
            }
            else
            {
                BonusBooster2Tr.SetActive(false);
            }
            if (BonusBoosters != null && BonusBoosters.Length > 2)
            {
                BonusBooster3Tr.SetActive(true);
                BonusBooster3Image.sprite = GetBoosterSprite(BonusBoosters[2]);
            }
            else
            {
                BonusBooster3Tr.SetActive(false);
            }

            // OK stays available whether or not the ad option appears.
            OkButtonTr.SetActive(true);
            // The ad button appears only when the caller allowed ads, a LevelContinue ad is
            // available, and the Load call for a BonusMove ad returns true.
            if (AdAvailable && adModule.IsAvailable(MT.Common.AdKind.LevelContinue) && adModule.Load(MT.Common.AdKind.BonusMove))
            {
                AdWatchButtonTr.SetActive(true);

                // show Tutorial arrow
                if (!Tutorial.IsCleared(CONTINUE_AD) && tutorialArrow == null)
                {
                    tutorialArrow = PrefabPool.Spawn("UI/TutorialArrow", ArrowAnchor, "Arrow");
                    tutorialArrow.SetActive(true);
                    tutorialArrow.transform.RectTransform().anchoredPosition = new Vector2(0, 0);
                    tutorialArrow.transform.localRotation = Quaternion.identity;
                    tutorialArrow.transform.Rotate(Vector3.forward, 180);
                }
            }
            else
            {
                AdWatchButtonTr.SetActive(false);
            }

            infoBubble.Setup();

            return true;
        }

        /// <summary>
        /// Returns the spawned arrow and the bubble after the base cleanup.
        /// </summary>
        protected override void OnCleanup()
        {
            base.OnCleanup();
            Smart.Cleanup(ref tutorialArrow);
            infoBubble.Cleanup();
        }

        [Handler("./" + CommonButton.Names.OkButton)]
        void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./" + CommonButton.Names.AdWatchButton)]
        IEnumerator Handler_AdWatchButton(InputAssistant.Clicked msg)
        {
            // Pressing the ad button while the arrow is up removes it and clears the tutorial key,
            // so later dialogs won't spawn it again.
            if (tutorialArrow)
            {
                Smart.Cleanup(ref tutorialArrow);
                Tutorial.AddCleared(CONTINUE_AD);
            }
            adModule.Show(MT.Common.AdKind.LevelContinue);
            // Waits for the ad module's WatchFinished message. On failure the ad button is hidden
            // and the dialog stays open with only OK.
            var signal = WaitFor.Message<AdModule.WatchFinished>();
            yield return signal;

            if (!signal.Message.Success)
            {
                AdWatchButtonTr.SetActive(false);
                OkButtonTr.SetActive(true);
                yield break;
            }
            // Marks the continue as ad-paid so IsAdWatched returns true for the caller after
            // confirmation.
            Params.Add(AD_WATCHED, "TRUE");
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./" + CommonButton.Names.CloseButton, ChoreScheme.SingleManaged)]
        IEnumerator Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            // The nonstop alert needs a nonstop stage, an active event status and a current
            // progress level above zero.
            bool alertNonstopEvent = PlayInfo.IsNonstopStage() && nonstopEventDataManager.EventStatus && 0 < nonstopEventDataManager.CurrentProgress.Level;
            bool isMainStage = stageData.PlayInfo.Kind == MT.Protocol.StageKind.Main;

            ButterflyCollectingEventModule butterflyCollectingEvent = eventManagerModule.GetActiveEvent<ButterflyCollectingEventModule>();
            // The butterfly and costume alerts apply only on main stages, only while that event is
            // active, and only if something was used on this stage.
            bool alertButterflyCollectingEvent = isMainStage && butterflyCollectingEvent != null && stageData.UsedButterflyCountOnStage > 0;

            CostumeDesignEventModule costumeDesingEvnet = eventManagerModule.GetActiveEvent<CostumeDesignEventModule>();
            bool alertCostumeDesignEvent = isMainStage && costumeDesingEvnet != null && costumeDesingEvnet.UsedBombCountOnStage > 0;

            bool alertEvent = alertNonstopEvent || alertButterflyCollectingEvent || alertCostumeDesignEvent;
            if (alertEvent && !infoBubble.IsVisible)
            {
                var characterEffect = EntitySystem.Get<UICharacterEffect>();
                // The bubble is anchored at the left character's head bone plus a fixed offset.
                Vector3 bubblePos = characterEffect.GetLeftChracterBonePosition("head") + new Vector3(0.16f, 0.38f);
                // Message priority: nonstop with butterfly gets a combined text, then butterfly
                // alone, then costume, and nonstop alone is the last case. For example, nonstop
                // plus costume without butterfly shows the costume text.
                if (alertNonstopEvent && alertButterflyCollectingEvent)
                {
                    infoBubble.Show(bubblePos, I18N.GetText("desc_butterflyLosing_3"));
                }
                else if (alertButterflyCollectingEvent)
                {
                    infoBubble.Show(bubblePos, I18N.GetText("desc_butterflyLosing_1"));
                }
                else if (alertCostumeDesignEvent)
                {
                    infoBubble.Show(bubblePos, I18N.GetText("desc_makingCostumeDesign_8"));
                }
                else
                {
                    infoBubble.Show(bubblePos, I18N.GetText("studioStageFail_2"));
                }
                // The dialog stays open; closing again while the bubble is visible skips this
                // branch and cancels.
                yield return WaitFor.Seconds(0.2f);
            }
            else
            {
                Cancel(DialogCancelType.Cancel);
            }
        }

        protected override IEnumerator OutAnimation()
        {
            // A visible bubble is hidden and given 0.2 seconds before the base out animation.
            if (infoBubble.IsVisible)
            {
                infoBubble.Hide();
                yield return WaitFor.Seconds(0.2f);
            }
            yield return base.OutAnimation();
        }

        /// <summary>
        /// summary.Results is indexed at 0 and 1 directly, so it must hold at least two results.
        /// </summary>
        public static StageContinueDialog Show(int continueGold, ObjectiveSummary summary, BoosterType[] bonusBoosters, StagePlayInfo playInfo, bool adAvailable, DialogOptions options = DialogOptions.AutoClose)
        {
            StageContinueDialog dialog = new StageContinueDialog()
            {
                ContinueGold = continueGold,
                Objective1 = summary.Results[0].Info,
                Objective1Completed = summary.Results[0].IsCompleted,
                Objective1Count = summary.Results[0].RemainCount,
                Objective2 = summary.Results[1].Info,
                Objective2Completed = summary.Results[1].IsCompleted,
                Objective2Count = summary.Results[1].RemainCount,
                BonusBoosters = bonusBoosters,
                PlayInfo = playInfo,
                AdAvailable = adAvailable,
                Options = options
            };
            DialogModule.Show(dialog);
            return dialog;
        }

        public bool IsAdWatched()
        {
            // True only when the key exists and its value is exactly "TRUE".
            return Params.ContainsKey(AD_WATCHED) && Params[AD_WATCHED] == "TRUE";
        }

        /// <summary>
        /// Maps five booster types to sprite resources; any other type returns null, leaving the
        /// icon image with no sprite.
        /// </summary>
        Sprite GetBoosterSprite(BoosterType boosterType)
        {
            switch (boosterType)
            {
                case BoosterType.LineBomb:
                    return Resources.Load<Sprite>("Tile/Bomb_Horizontal");

                case BoosterType.RoundBomb:
                    return Resources.Load<Sprite>("Tile/Bomb_Round");

                case BoosterType.CubeBomb:
                    return Resources.Load<Sprite>("Tile/Bomb_Cube");

                case BoosterType.Eraser:
                    return Resources.Load<Sprite>("UI/eraser");

                case BoosterType.Scissors:
                    return Resources.Load<Sprite>("UI/scissors");

                default:
                    return null;
            }
        }
    }
}
