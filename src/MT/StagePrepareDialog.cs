/*
 * Builds and runs the pre-stage dialog where the player checks a stage's objectives, picks from
 * three booster slots, may watch a rewarded ad for a stage bonus, and then starts or cancels. Show
 * stores its arguments in properties and hands the dialog to DialogModule. OnSetup then picks the
 * prefab, caches child components, decides through PrepareTutorial which tutorial applies, draws
 * each slot with UpdateBoosterState and starts the tutorial with PlayTutorial. The UseBoosters
 * array is the shared selection state: tap handlers flip it through ToggleBoosterChore,
 * infinite-booster messages and timers set or clear it, and the UseBooster1 to UseBooster3
 * properties expose it. tutorialIndex and boosterTutorialIndex use -1 for "none", and most methods
 * read them to gate input, infinite mode and which slots are enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using System.Collections;
using MT.Common;
using MT.Model;
using MT.Protocol;
using DG.Tweening;
using MT.GameBoard;
using System;
using System.Linq;
using TOY.Silvervine;

namespace MT
{
    public partial class StagePrepareDialog : Dialog
    {
        /// <summary>
        /// Turns a booster anchor's world position into viewport coordinates for the tutorial focus
        /// effect in BoosterTutorialChore.
        /// </summary>
        [SceneObject("UIRoot/Camera")]
        Camera cameraUI;


        /// <summary>
        /// Decides whether the bonus-move ad is offered, loads and shows it, and supplies the total
        /// rewarded-video watch count used for the daily roll.
        /// </summary>
        [Injection]
        AdModule adModule;

        /// <summary>
        /// Only its IsEventOn result, its win count and its notice popup are used; these drive the
        /// tailoring progress panel.
        /// </summary>
        [Injection]
        TailorClassEventModule tailorClassEventModule;

        /// <summary>
        /// Its UniversalTime date is compared with the stored check date, so the bonus roll happens
        /// at most once per UTC day for each stage kind.
        /// </summary>
        [Injection]
        TimeModule timeModule;

        /// <summary>
        /// Each prefix is joined with PlayInfo.Kind to form a per-kind key in StashStorage, e.g.
        /// "IsBonusMoveAvailableOn" plus Main gives "IsBonusMoveAvailableOnMain".
        /// </summary>
        public const string AVAILABLE_BONUS_MOVE_PREFIX = "IsBonusMoveAvailableOn";
        public const string LAST_BONUS_CHECK_TIME_PREFIX = "LastBonusAvailableCheckTimeOn";

        /// <summary>
        /// Slot arrays indexed 0 to 2 for Booster1 to Booster3 and filled by InitBoosterComponents.
        /// Their length of 3 matches UseBoosters and the tutorials array, and that index is used
        /// across all of them.
        /// </summary>
        protected Transform[] BoosterFocusAnchor = new Transform[3];
        protected UnityEngine.UI.Button[] BoosterButton = new UnityEngine.UI.Button[3];
        protected Transform[] BoosterBgLockeds = new Transform[3];
        protected Transform[] BoosterBgDeselecteds = new Transform[3];
        protected Transform[] BoosterBgSelecteds = new Transform[3];
        protected Transform[] BoosterBgInfiniteds = new Transform[3];
        protected RectTransform[] BoosterDeselecteds = new RectTransform[3];
        protected UnityEngine.UI.Text[] BoosterCountTexts = new UnityEngine.UI.Text[3];
        protected RectTransform[] BoosterSelecteds = new RectTransform[3];
        protected RectTransform[] BoosterChecks = new RectTransform[3];
        protected RectTransform[] BoosterInfinitys = new RectTransform[3];
        protected UnityEngine.UI.Text[] BoosterInfinieTimeTexts = new UnityEngine.UI.Text[3];
        protected RectTransform[] BoosterEmptys = new RectTransform[3];
        protected RectTransform[] BoosterLockeds = new RectTransform[3];

        /// <summary>
        /// Ties a main-group stage number to the cleared-key and text key of one booster slot's
        /// tutorial. Its position in the tutorials array is the booster index it teaches.
        /// </summary>
        public struct Tutorial
        {
            public int StageNumber;
            public string Key;
            public string Text;

            public Tutorial(int stageNumber, string key, string text)
            {
                StageNumber = stageNumber;
                Key = key;
                Text = text;
            }
        }

        /// <summary>
        /// Built in OnSetup before PrepareTutorial, which reads it. IsBoosterEnable indexes it
        /// directly by booster index.
        /// </summary>
        Tutorial[] tutorials = null;

        /// <summary>
        /// Stays null until OnSetup chooses between the normal and hard prefab. It is assigned
        /// before base.OnSetup is called.
        /// </summary>
        string prefabName = null;
        public override string PrefabName { get { return prefabName; } }
        public string Title { get; protected set; }
        public bool IsRetry { get; protected set; }
        public ObjectiveInfo Objective1 { get; protected set; }
        public ObjectiveInfo Objective2 { get; protected set; }
        /// <summary>
        /// These read the live selection, so they reflect every toggle, purchase and
        /// infinite-booster change made while the dialog is open.
        /// </summary>
        public bool UseBooster1 { get { return UseBoosters[0]; } }
        public bool UseBooster2 { get { return UseBoosters[1]; } }
        public bool UseBooster3 { get { return UseBoosters[2]; } }
        /// <summary>
        /// During a booster tutorial these report true only for the tutorial slot, whatever the
        /// real infinite timers say.
        /// </summary>
        public bool InfiniteBooster1 { get { return IsInfiniteMode(0); } }
        public bool InfiniteBooster2 { get { return IsInfiniteMode(1); } }
        public bool InfiniteBooster3 { get { return IsInfiniteMode(2); } }

        public StagePlayInfo PlayInfo { get; protected set; }

        protected Text TitleText;
        protected Button CloseButtonScript;
        protected RectTransform ButtonArea;
        protected RectTransform OkButtonTr;
        protected Button OkButtonScript;
        protected Text OkButtonText;

        protected RectTransform BoosterGroup;
        protected RectTransform AddBonusButtonTr;
        protected RectTransform BonusIconTr;
        protected RectTransform BonusRotateTr;
        /// <summary>
        /// Created by Show from the three flags. OnSetup also sets a slot when that slot is in
        /// infinite mode.
        /// </summary>
        protected bool[] UseBoosters;

        protected RectTransform Objective1Tr;
        protected Image Objective1Image;
        protected RectTransform Objective1CountTr;
        protected Text Objective1CountText;

        protected RectTransform Objective2Tr;
        protected Image Objective2Image;
        protected RectTransform Objective2CountTr;
        protected Text Objective2CountText;

        /// <summary>
        /// -1 means no tutorial is active and makes TutorialEnd a no-op. The character-select
        /// tutorial sets it to 0, and a booster tutorial whose text is shown sets it to the slot
        /// index.
        /// </summary>
        int tutorialIndex = 0;
        /// <summary>
        /// Slot whose tutorial belongs to the current main stage, or -1. While it is set,
        /// IsInfiniteMode is true only for that slot, IsBoosterEnable locks the other slots, and no
        /// infinite timers run.
        /// </summary>
        int boosterTutorialIndex = 0;
        /// <summary>
        /// True when the town tutorial is at CharacterSelect. FinishCharacterSelectTutorial clears
        /// it, and this flag takes precedence over any booster tutorial.
        /// </summary>
        bool characterSelectorTutorial = false;
        [Managed]
        Chore tutorialChore;
        GameObject tutorialTextBox;
        GameObject tutorialArrow;
        /// <summary>
        /// BlockedByTutorial reads both flags so the OK, close and booster buttons ignore taps
        /// while a locked-slot text box tweens in and until a touch dismisses it.
        /// </summary>
        bool isTutorialTweening;
        bool isWaitForClick;

        CharacterSelector characterSelector;

        /// <summary>
        /// One countdown chore per slot. SetInfiniteTimerChore picks the field by reference, so
        /// replacing or stopping a slot's timer only touches that slot.
        /// </summary>
        [Managed]
        Chore booster1InfiniteTimer;
        [Managed]
        Chore booster2InfiniteTimer;
        [Managed]
        Chore booster3InfiniteTimer;

        /// <summary>
        /// Started in OnSetup when the bonus ad kind is available for a Main or Repeat stage.
        /// </summary>
        [Managed]
        Chore bonusIconRotate;

        /// <summary>
        /// Spawned in OnSetup under the dialog canvas rather than inside the dialog, so OnCleanup
        /// must clear and despawn it explicitly.
        /// </summary>
        TailoringClassProgress tailorEventScript;

        protected override bool OnSetup(RectTransform parentTr)
        {
            // The pool is marked with the chosen name, and PrefabName returns it, before
            // base.OnSetup runs.
            prefabName = PlayInfo.IsDifficultStage() ? "UI/HardStagePrepareDialog" : "UI/StagePrepareDialog";
            PrefabPool.Mark(prefabName);

            base.OnSetup(parentTr);

            // Order matters because the index is the booster slot. For example, main stage 11
            // matches the second entry, so slot 1 (Booster2) gets the tutorial.
            tutorials = new Tutorial[] {
                new Tutorial(9, "BoosterTutorial14", "tutorial_booster1_renew0523"),
                new Tutorial(11, "BoosterTutorial20", "tutorial_booster2_renew0523"),
                new Tutorial(13, "BoosterTutorial23", "tutorial_booster3_renew0523"),
            };
            // Must come before InitBoosterComponents, because IsBoosterEnable reads
            // boosterTutorialIndex, which this sets.
            PrepareTutorial();

            TitleText = Tr.FindChildByPath<Text>("TitleFrame/Text");
            ButtonArea = Tr.FindChildByPath<RectTransform>("ButtonArea");
            OkButtonTr = Tr.FindChildByPath<RectTransform>("OkButton");
            OkButtonScript = OkButtonTr.GetComponent<Button>();
            OkButtonText = Tr.FindChildByPath<Text>("OkButton/Text");
            CloseButtonScript = Tr.FindChildByPath<Button>("CloseButton");
            AddBonusButtonTr = Tr.FindChildByPath<RectTransform>("AddBonusButton");
            BonusIconTr = AddBonusButtonTr.FindChildByPath<RectTransform>("BonusIcon");
            BonusRotateTr = AddBonusButtonTr.FindChildByPath<RectTransform>("BonusRotate");

            Objective1Tr = Tr.FindChildByPath<RectTransform>("ObjectiveGroup/Objective1");
            Objective1Image = Objective1Tr.GetComponent<Image>();
            Objective1CountTr = Objective1Tr.FindChildByName<RectTransform>("CountFrame");
            Objective1CountText = Objective1CountTr.FindChildByName<Text>("CountText");

            Objective2Tr = Tr.FindChildByPath<RectTransform>("ObjectiveGroup/Objective2");
            Objective2Image = Objective2Tr.GetComponent<Image>();
            Objective2CountTr = Objective2Tr.FindChildByName<RectTransform>("CountFrame");
            Objective2CountText = Objective2CountTr.FindChildByName<Text>("CountText");

            BoosterGroup = Tr.FindChildByPath<RectTransform>("BoosterGroup");
            InitBoosterComponents(0, "BoosterGroup/Booster1");
            InitBoosterComponents(1, "BoosterGroup/Booster2");
            InitBoosterComponents(2, "BoosterGroup/Booster3");

            TitleText.SetText(Title);
            string okText = IsRetry ? I18N.GetText("btn_tryAgain") : I18N.GetText("btn_start");
            OkButtonText.SetText(okText);

            // The bonus button can appear only for Main or Repeat kinds with the ad kind
            // available. The && means Load is attempted only after the daily roll in
            // IsStageBonusAvailable succeeds. The rotation chore starts in this branch even if the
            // button stays hidden.
            bool addBonusButtonActive = (PlayInfo.Kind == StageKind.Main || PlayInfo.Kind == StageKind.Repeat);
            if (addBonusButtonActive && adModule.IsAvailable(AdKind.BonusMove))
            {
                AddBonusButtonTr.SetActive(IsStageBonusAvailable() && adModule.Load(AdKind.BonusMove));
                bonusIconRotate = Chore.Execute(BonusIconRotateChore);
            }
            else
            {
                AddBonusButtonTr.SetActive(false);
            }

            // The bonus button reuses the OK wording, so it also reads "try again" on retries.
            Tr.FindChildByPath<Text>("AddBonusButton/Text").SetText(okText);

            // An objective of type None is hidden. A value of 0 hides only the count frame, though
            // the text is still set to "0".
            if (Objective1.ObjectiveType != ObjectiveType.None)
            {
                Objective1Tr.SetActive(true);
                Objective1Image.sprite = Objective.GetSprite(Objective1);
                Objective1CountTr.SetActive(Objective1.ObjectiveValue > 0);
                Objective1CountText.SetText(Objective1.ObjectiveValue.ToString());
            }
            else
            {
                Objective1Tr.SetActive(false);
            }

            if (Objective2.ObjectiveType != ObjectiveType.None)
            {
                Objective2Tr.SetActive(true);
                Objective2Image.sprite = Objective.GetSprite(Objective2);
                Objective2CountTr.SetActive(Objective2.ObjectiveValue > 0);
                Objective2CountText.SetText(Objective2.ObjectiveValue.ToString());
            }
            else
            {
                Objective2Tr.SetActive(false);
            }

            // The close button stays hidden while the town tutorial is at
            // HideStagePrepareDialogExit. OnCleanup then completes that step.
            CloseButtonScript.SetActive(TownTutorial.GetCurrentKind() != TownTutorial.Kind.HideStagePrepareDialogExit);

            // A slot in infinite mode starts selected even if the caller passed false. During a
            // booster tutorial this selects the tutorial slot, because IsInfiniteMode is true only
            // for it.
            UseBoosters[0] = UseBoosters[0] || IsInfiniteMode(0);
            UseBoosters[1] = UseBoosters[1] || IsInfiniteMode(1);
            UseBoosters[2] = UseBoosters[2] || IsInfiniteMode(2);

            // Only enabled slots are redrawn here. Locked slots keep the greyed look set by
            // InitBoosterComponents.
            UpdateBoosterState(0);
            UpdateBoosterState(1);
            UpdateBoosterState(2);

            // Runs after the slots are drawn, so BoosterTutorialChore's forced infinite look for
            // the tutorial slot is applied after UpdateBoosterState.
            PlayTutorial();

            // The partner selector is skipped only for main-group stages 1 and 2. For example,
            // Main stage 2 gets none, while Main stage 3 or any non-Main stage gets one.
            if (PlayInfo.Group != "Main" || PlayInfo.StageNumber > 2)
            {
                characterSelector = new CharacterSelector();
                characterSelector.Setup(PlayInfo);
            }

            // The tailoring progress panel appears only while the event is on and only for the
            // Main group or groups whose name contains "Repeat".
            if (tailorClassEventModule.IsEventOn())
            {
                if (PlayInfo.Group == "Main" || PlayInfo.Group.Contains("Repeat"))
                {
                    const string tailorEventSpawnParent = "UIRoot/DialogCanvas";
                    var tailorEventSpawnObject = PrefabPool.Spawn("UI/TailoringClassProgress", tailorEventSpawnParent);

                    tailorEventScript = tailorEventSpawnObject.GetComponent<TailoringClassProgress>();
                    tailorEventScript.Setup(tailorClassEventModule.TailorClassWinCount, SyncResources.StageNumber);
                    tailorEventScript.EnableTorsoAnimation(false);
                }
            }
            return true;
        }

        /// <summary>
        /// Releases what OnSetup spawned. If the town tutorial is still at the step that hid the
        /// close button, closing the dialog completes that step.
        /// </summary>
        protected override void OnCleanup()
        {
            Smart.Cleanup(ref tutorialTextBox);
            Smart.Cleanup(ref characterSelector);

            if (tailorEventScript != null)
            {
                tailorEventScript.Clear();
                PrefabPool.Despawn(tailorEventScript.gameObject);
                tailorEventScript = null;
            }

            if (TownTutorial.GetCurrentKind() == TownTutorial.Kind.HideStagePrepareDialogExit)
            {
                new TownTutorial.FinishCall() { Kind = TownTutorial.Kind.HideStagePrepareDialogExit }.Dispatch(null);
            }

            base.OnCleanup();
        }

        [Handler("./OkButton")]
        void Handler_OkButton(InputAssistant.Clicked msg)
        {
            // Taps are ignored while a locked-slot text box is tweening or waiting to be
            // dismissed.
            if (BlockedByTutorial())
                return;

            new TownPopupSequenceModule.ForceBreak().Dispatch(null);

            // Ends any running tutorial, which also stops the transition focus, before the dialog
            // confirms.
            TutorialEnd();
            Funnel.Send("Tutorial_Select_Play");
            SoundModule.PlaySound("ButtonClick");
            new UICharacterEffect.Hide().Dispatch(null);
            Confirm(DialogConfirmType.Ok);
        }

        /// <summary>
        /// Shows the bonus-move ad and waits for WatchFinished. A failed watch hides the button and
        /// leaves the dialog open.
        /// </summary>
        [Handler("./AddBonusButton")]
        IEnumerator Handler_AddBonusButton(InputAssistant.Clicked msg)
        {
            //Show Ad
            new UICharacterEffect.Hide().Dispatch(null);
            adModule.Show(AdKind.BonusMove);
            var wait = WaitFor.Message<AdModule.WatchFinished>();
            yield return wait;
            if (wait.Message.Success == false)
            {
                AddBonusButtonTr.SetActive(false);
                yield break;
            }

            // A bonus type is drawn only while none is stored. With int arguments Random.Range
            // excludes the upper bound, so with four enum names the index is 1, 2 or 3, and index
            // 0 is never drawn.
            if (BasicStorage.StageBonusType == BonusType.None)
            {
                int bonusTypeIndex = UnityEngine.Random.Range(1, System.Enum.GetNames(typeof(BonusType)).Length);
                BasicStorage.StageBonusType = BitConvert.IntToEnum32<BonusType>(bonusTypeIndex);
            }
            // The bonus flag is saved immediately, before Confirm closes the dialog.
            BasicStorage.UseStageBonus = true;
            StorageModule.SaveNow<BasicStorage>();

            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./CloseButton")]
        void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            // Same tutorial gate as the OK button. The close button can also be hidden entirely
            // during the town tutorial.
            if (BlockedByTutorial())
                return;

            SoundModule.PlaySound("ButtonClick");
            new UICharacterEffect.Hide().Dispatch(null);
            Cancel(DialogCancelType.Cancel);
        }

        /// <summary>
        /// Each booster handler checks the tutorial gate, ends any active tutorial, then runs
        /// ToggleBoosterChore for its slot (0, 1 or 2).
        /// </summary>
        [Handler("./Booster1", ChoreScheme.Single)]
        IEnumerator Handler_Booster1Button(InputAssistant.Clicked msg)
        {
            if (BlockedByTutorial())
                yield break;

            TutorialEnd();
            SoundModule.PlaySound("ButtonClick");

            yield return ToggleBoosterChore(0);
        }

        [Handler("./Booster2", ChoreScheme.Single)]
        IEnumerator Handler_Booster2Button(InputAssistant.Clicked msg)
        {
            if (BlockedByTutorial())
                yield break;

            TutorialEnd();
            SoundModule.PlaySound("ButtonClick");

            yield return ToggleBoosterChore(1);
        }

        [Handler("./Booster3", ChoreScheme.Single)]
        IEnumerator Handler_Booster3Button(InputAssistant.Clicked msg)
        {
            if (BlockedByTutorial())
                yield break;

            TutorialEnd();
            SoundModule.PlaySound("ButtonClick");

            yield return ToggleBoosterChore(2);
        }

        /// <summary>
        /// Reward handlers pass 1 to 3 to ShowTailorClassTooltip, which does nothing when no
        /// tailoring panel was spawned.
        /// </summary>
        [Handler("TailorEventReward1")]
        void Handler_TailorEventReward1(InputAssistant.Clicked msg)
        {
            ShowTailorClassTooltip(1);
        }

        [Handler("TailorEventReward2")]
        void Handler_TailorEventReward2(InputAssistant.Clicked msg)
        {
            ShowTailorClassTooltip(2);
        }

        [Handler("TailorEventReward3")]
        void Handler_TailorEventReward3(InputAssistant.Clicked msg)
        {
            ShowTailorClassTooltip(3);
        }

        [Handler("TailorEventInfo", ChoreScheme.Single)]
        IEnumerator Handler_TailorEventInfo(InputAssistant.PointerDown msg)
        {
            yield return tailorClassEventModule.NoticePopup(true);
        }

        /// <summary>
        /// A touch on the dialog canvas first dismisses a locked-slot text box that is waiting for
        /// a click. It then ends any active tutorial.
        /// </summary>
        [Handler("DialogCanvas/Touch")]
        void Handler_Touch(InputAssistant.PointerDown msg)
        {
            if (isWaitForClick)
            {
                isWaitForClick = false;
                Smart.Cleanup(ref tutorialTextBox);
            }
            if (tutorialIndex != -1)
                TutorialEnd();
        }

        /// <summary>
        /// Touches on the transition foreground, where the booster tutorial's focus overlay and
        /// text box live, end the tutorial whenever a booster tutorial belongs to this stage.
        /// </summary>
        [Handler("TransitionCanvas/Foreground")]
        void Handler_Transition(InputAssistant.PointerDown msg)
        {
            if (boosterTutorialIndex != -1)
                TutorialEnd();
        }

        [Handler]
        void Handler(InfiniteBooster.InfiniteBoosterAdded msg)
        {
            // Ignored while the dialog's root is inactive. Otherwise the slot is selected and
            // redrawn, and the redraw starts its countdown when infinite mode is on.
            if (Tr.GetActiveSelf() == false)
                return;

            UseBoosters[msg.BoosterIndex] = true;
            UpdateBoosterState(msg.BoosterIndex);
        }

        [Handler]
        void Handler(CharacterSelector.Swapped msg)
        {
            // Swapping partner characters counts as completing the character-select tutorial.
            if (characterSelectorTutorial)
                FinishCharacterSelectTutorial();
        }

        /// <summary>
        /// Defaults to auto-close and cancel-on-outside-touch. The properties set here are what
        /// OnSetup reads when the dialog is built.
        /// </summary>
        public static StagePrepareDialog Show(string title, bool isRetry, ObjectiveInfo objective1, ObjectiveInfo objective2,
            bool useBooster1, bool useBooster2, bool useBooster3, StagePlayInfo playInfo, DialogOptions options = DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside)
        {
            var dialog = new StagePrepareDialog()
            {
                Title = title,
                IsRetry = isRetry,
                Objective1 = objective1,
                Objective2 = objective2,
                UseBoosters = new[] { useBooster1, useBooster2, useBooster3 },
                PlayInfo = playInfo,
                Options = options,
            };
            DialogModule.Show(dialog);
            return dialog;
        }

        protected override IEnumerator InAnimation()
        {
            // The tailoring panel and partner selector sit outside the dialog, so they are
            // animated in and out alongside it.
            if (tailorEventScript != null)
                tailorEventScript.ShowTween();

            if (characterSelector != null)
                characterSelector.Show();

            yield return base.InAnimation();
        }

        protected override IEnumerator OutAnimation()
        {
            if (tailorEventScript != null)
                tailorEventScript.HideTween();

            if (characterSelector != null)
                characterSelector.Hide();

            // Called unconditionally; it returns at once unless the character-select tutorial is
            // still active.
            FinishCharacterSelectTutorial();

            yield return base.OutAnimation();
        }

        /// <summary>
        /// Shows one child of BonusRotateTr at a time, switching every 0.5 seconds. The next index
        /// comes from RotateInc bounded by the child count. It loops until the managed chore is
        /// stopped.
        /// </summary>
        IEnumerator BonusIconRotateChore()
        {
            var rotateTime = 0.5f;
            var visibleIndex = 0;
            while (true)
            {
                for (int i = 0; i < BonusRotateTr.childCount; ++i)
                {
                    BonusRotateTr.GetChild(i).SetActive(i == visibleIndex);
                }

                yield return WaitFor.Seconds(rotateTime);
                visibleIndex = visibleIndex.RotateInc(BonusRotateTr.childCount);
            }
        }

        IEnumerator ToggleBoosterChore(int index)
        {
            // Unity's object-to-bool conversion makes an existing text box block toggling. A
            // finished dialog also ignores taps.
            if (tutorialTextBox || IsClosed || IsConfirmed || IsCanceled)
                yield break;

            //Infinite인 상태에서는 토글 불허
            if (IsInfiniteMode(index))
                yield break;

            //튜토 미완료
            if (IsBoosterEnable(index) == false)
            {
                tutorialTextBox = PrefabPool.Spawn("UI/TutorialTextBox", "UIRoot/DialogCanvas", "TutorialTextBox");
                var script = tutorialTextBox.GetComponent<TutorialTextBox>();
                string textKey;
                // Worked keys: during this stage's booster tutorial, slot 0 uses
                // "tutorial_boosterDisable1". Otherwise slot 0 uses "tutorial_booster2Locked",
                // because the locked key adds 2 to the index.
                if (boosterTutorialIndex != -1)
                    textKey = $"tutorial_boosterDisable{index + 1}";
                else
                    textKey = $"tutorial_booster{index + 2}Locked";

                // Any character other than Jamie switches to an alternate text set by changing
                // the key prefix.
                if (characterSelector != null && characterSelector.CurrentCharacter != PartnerCharacter.Jamie)
                    textKey = textKey.Replace("tutorial_", "tutorial_jerome_");

                script.SetText(I18N.GetText(textKey));
                script.SetRectWithoutCharacter(700, 270);
                script.SetTouchEnable(true);
                tutorialTextBox.transform.SetPositionXY(0, -0.2f);
                tutorialTextBox.SetActive(true);
                script.SetCursorBlink(true);

                // The box first blocks the buttons while it tweens in, then keeps them blocked
                // through isWaitForClick until Handler_Touch clears it.
                isTutorialTweening = true;
                yield return script.PlayTweenYield();
                isTutorialTweening = false;

                isWaitForClick = true;
                yield break;
            }

            //구입
            if (UseBoosters[index] == false && SyncResources.BoosterIndexToCount(index) < 1)
            {
                // Reached only when turning a slot on with a count below 1. A cancelled purchase
                // leaves the slot unchanged, while any other close goes on to select it.
                var dialog = BoosterBuyDialog.Show(index, DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside | DialogOptions.ChildDialog);
                yield return DialogEx.WaitForClose(dialog);
                if (dialog.IsCanceled)
                    yield break;
            }

            // Deselecting never opens the buy dialog. The flip is redrawn at once, which also
            // stops or starts that slot's infinite timer.
            UseBoosters[index] = !UseBoosters[index];
            UpdateBoosterState(index);
        }

        /// <summary>
        /// Caches one slot's child objects into the arrays at the given index and sets its starting
        /// look. A locked slot shows its locked background and marker with greyed images; an
        /// enabled slot shows only the deselected background until UpdateBoosterState runs.
        /// </summary>
        void InitBoosterComponents(int index, string path)
        {
            var parentTr = Tr.FindChildByPath(path);

            BoosterFocusAnchor[index] = parentTr.FindChildByName<Transform>("FocusAnchor");

            BoosterBgLockeds[index] = parentTr.FindChildByPath<Transform>("BoosterFrame/BgLocked");
            BoosterBgDeselecteds[index] = parentTr.FindChildByPath<Transform>("BoosterFrame/BgDeselected");
            BoosterBgSelecteds[index] = parentTr.FindChildByPath<Transform>("BoosterFrame/BgSelected");
            BoosterBgInfiniteds[index] = parentTr.FindChildByPath<Transform>("BoosterFrame/BgInfinited");

            BoosterDeselecteds[index] = parentTr.FindChildByName<RectTransform>("Deselected");
            BoosterCountTexts[index] = BoosterDeselecteds[index].FindChildByName<Text>("Text");

            BoosterSelecteds[index] = parentTr.FindChildByName<RectTransform>("Selected");
            BoosterChecks[index] = parentTr.FindChildByPath<RectTransform>("Selected/Check");
            BoosterInfinitys[index] = parentTr.FindChildByPath<RectTransform>("Selected/Infinity");
            BoosterInfinieTimeTexts[index] = parentTr.FindChildByPath<Text>("Selected/Infinity/Timer/Text");

            BoosterEmptys[index] = parentTr.FindChildByName<RectTransform>("Empty");
            BoosterLockeds[index] = parentTr.FindChildByName<RectTransform>("Locked");

            BoosterButton[index] = parentTr.GetComponent<UnityEngine.UI.Button>();

            var boosterImage = parentTr.FindChildByPath<Transform>("BoosterFrame/BoosterImage");
            var mainImage = boosterImage.GetComponent<Image>();
            var childImages = boosterImage.transform.GetComponentsInChildren<Image>();

            // Depends on boosterTutorialIndex and tutorials already being set by OnSetup.
            var enable = IsBoosterEnable(index);

            BoosterBgLockeds[index].SetActive(!enable);
            BoosterBgDeselecteds[index].SetActive(enable);
            BoosterBgSelecteds[index].SetActive(false);
            BoosterBgInfiniteds[index].SetActive(false);

            BoosterLockeds[index].SetActive(!enable);
            BoosterDeselecteds[index].SetActive(false);
            BoosterSelecteds[index].SetActive(false);
            BoosterChecks[index].SetActive(true);
            BoosterInfinitys[index].SetActive(false);
            BoosterEmptys[index].SetActive(false);

            BoosterButton[index].enabled = true;

            if (mainImage != null)
                mainImage.color = enable ? Color.white : Color.grey;
            if (childImages != null)
            {
                foreach (var child in childImages)
                {
                    child.color = enable ? Color.white : Color.grey;
                }
            }
        }

        /// <summary>
        /// Worked cases for an enabled slot. Unselected with count 0 shows BgDeselected and Empty.
        /// Unselected with count 3 shows Deselected with "3". Selected and not infinite shows
        /// BgSelected and Check. Selected and infinite shows BgInfinited and Infinity.
        /// </summary>
        void UpdateBoosterState(int index)
        {
            if (IsBoosterEnable(index))
            {
                var count = SyncResources.BoosterIndexToCount(index);
                BoosterBgDeselecteds[index].SetActive(!UseBoosters[index]);
                BoosterBgSelecteds[index].SetActive(UseBoosters[index] && !IsInfiniteMode(index));
                BoosterBgInfiniteds[index].SetActive(UseBoosters[index] && IsInfiniteMode(index));

                BoosterDeselecteds[index].SetActive(UseBoosters[index] == false && count > 0);
                BoosterCountTexts[index].SetText(count.ToString());
                BoosterCountTexts[index].SetActive(true);
                BoosterSelecteds[index].SetActive(UseBoosters[index]);
                BoosterChecks[index].SetActive(UseBoosters[index] && (IsInfiniteMode(index) == false));
                BoosterInfinitys[index].SetActive(UseBoosters[index] && IsInfiniteMode(index));
                BoosterEmptys[index].SetActive(UseBoosters[index] == false && count < 1);

                // No countdown runs while this stage has a booster tutorial, so the tutorial
                // slot's forced infinite look is not backed by a real timer.
                if (boosterTutorialIndex == -1)
                    SetInfiniteTimerChore(index, (UseBoosters[index] && IsInfiniteMode(index)));
            }
        }

        /// <summary>
        /// Rules in order: with tutorials off, or outside the Main group, every slot is enabled.
        /// During a booster tutorial only the tutorial slot is enabled. Otherwise a slot unlocks
        /// once the stage reaches its tutorial stage, e.g. Main stage 10 enables slot 0 (stage 9)
        /// and locks slots 1 and 2 (stages 11 and 13).
        /// </summary>
        bool IsBoosterEnable(int index)
        {
            if (TutorialOptions.IsTutorialOn == false)
                return true;

            if (index < 0 && tutorials.Length <= index)
                return false;

            if (PlayInfo.Group != "Main")
                return true;

            if (boosterTutorialIndex != -1 && boosterTutorialIndex != index)
                return false;

            if (tutorials[index].StageNumber <= PlayInfo.StageNumber)
                return true;
            return false;
        }

        /// <summary>
        /// During a booster tutorial the answer is faked so only the tutorial slot counts as
        /// infinite. Otherwise InfiniteBooster decides from the item mapped to the slot.
        /// </summary>
        bool IsInfiniteMode(int index)
        {
            if (boosterTutorialIndex != -1)
                return boosterTutorialIndex == index;

            var itemType = InfiniteBooster.TranslateInfiniteItem(index);
            return InfiniteBooster.IsInfiniteTime(itemType);
        }

        void SetInfiniteTimerChore(int index, bool active)
        {
            // The slot's own field, so the new timer is kept where the next call and the cleanup find it.
            ref Chore chore = ref booster1InfiniteTimer;
            switch (index)
            {
                case 0:
                    break;
                case 1:
                    chore = ref booster2InfiniteTimer;
                    break;
                case 2:
                    chore = ref booster3InfiniteTimer;
                    break;
                default:
                    return;
            }
            // Any previous timer for the slot is stopped first, so each slot has at most one
            // countdown. An index outside 0 to 2 returns above without touching any timer.
            Smart.Cleanup(ref chore);
            if (active)
            {
                chore = Chore.Create(InfiniteTimerChore(index));
                chore.Execute();
            }
        }

        /// <summary>
        /// Refreshes the remaining-time text every game second. When infinite time runs out it
        /// deselects the slot and redraws it, and that redraw passes false to SetInfiniteTimerChore
        /// for this slot.
        /// </summary>
        IEnumerator InfiniteTimerChore(int index)
        {
            while (true)
            {
                if (IsInfiniteMode(index) == false)
                {
                    UseBoosters[index] = false;
                    UpdateBoosterState(index);
                    yield break;
                }

                var type = InfiniteBooster.TranslateInfiniteItem(index);
                BoosterInfinieTimeTexts[index].SetActive(true);
                BoosterInfinieTimeTexts[index].SetText(InfiniteBooster.GetInfiniteRemainTimeString(type));
                yield return WaitFor.GameSeconds(1);
            }            
        }

        /// <summary>
        /// Resets all tutorial state, then only the Main group can have one. The character-select
        /// step wins over boosters. Otherwise the slot whose tutorial stage equals this stage is
        /// chosen, e.g. Main stage 13 gives index 2.
        /// </summary>
        void PrepareTutorial()
        {
            tutorialIndex = -1;
            boosterTutorialIndex = -1;
            characterSelectorTutorial = false;

            if (PlayInfo.Group != "Main")
                return;

            if (TownTutorial.GetCurrentKind() == TownTutorial.Kind.CharacterSelect)
            {
                characterSelectorTutorial = true;
                return;
            }

            for (int i = 0; i < tutorials.Length; i++)
            {
                if (tutorials[i].StageNumber == PlayInfo.StageNumber)
                {
                    boosterTutorialIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// At most one tutorial chore is started, and it is kept in tutorialChore so TutorialEnd
        /// and FinishCharacterSelectTutorial can stop it.
        /// </summary>
        void PlayTutorial()
        {
            if(characterSelectorTutorial)
            {
                tutorialChore = Chore.Execute(CharacterSelectorTutorialChore);
                return;
            }

            if(boosterTutorialIndex != -1)
            {
                tutorialChore = Chore.Execute(BoosterTutorialChore);
            }
        }

        IEnumerator CharacterSelectorTutorialChore()
        {
            // Waits for the Opened message, so the text box appears only after the dialog has
            // opened.
            yield return WaitFor.Message<Opened>();

            // Setting tutorialIndex to 0 lets a touch or button route through TutorialEnd to
            // finish this tutorial. Touch on the box itself is disabled.
            tutorialIndex = 0;
            tutorialTextBox = PrefabPool.Spawn("UI/TutorialTextBox", "UIRoot/DialogCanvas", "TutorialTextBox");
            var script = tutorialTextBox.GetComponent<TutorialTextBox>();

            var textKey = "tutorial_characterSelect";
            script.SetText(I18N.GetText(textKey));
            script.SetRectWithoutCharacter(700, 200);
            script.SetTouchEnable(false);
            tutorialTextBox.transform.SetPositionXY(0, -0.2f);
            tutorialTextBox.SetActive(true);
            script.SetCursorBlink(false);

            script.PlayTween();

            if (characterSelector != null)
                characterSelector.AddTutorialArrow();
        }

        /// <summary>
        /// Forces the tutorial slot to look selected and infinite, with no timer and a disabled
        /// button. It also sets UseBoosters so starting the stage uses that booster.
        /// </summary>
        IEnumerator BoosterTutorialChore()
        {
            var index = boosterTutorialIndex;

            BoosterBgDeselecteds[index].SetActive(false);
            BoosterBgSelecteds[index].SetActive(false);
            BoosterBgInfiniteds[index].SetActive(true);
            BoosterDeselecteds[index].SetActive(false);
            BoosterCountTexts[index].SetActive(false);
            BoosterSelecteds[index].SetActive(true);
            BoosterChecks[index].SetActive(false);
            BoosterEmptys[index].SetActive(false);
            BoosterInfinitys[index].SetActive(true);
            BoosterInfinieTimeTexts[index].SetActive(false);
            BoosterButton[index].enabled = false;

            UseBoosters[index] = true;

            // The explanation and focus are shown only while the key is not yet cleared. The key
            // is recorded right after the text appears, so later visits skip this part.
            if (MT.Tutorial.IsCleared(tutorials[index].Key) == false)
            {
                tutorialIndex = boosterTutorialIndex;
                yield return WaitFor.Message<Opened>();

                var pos = BoosterFocusAnchor[index].position;

                tutorialTextBox = PrefabPool.Spawn("UI/TutorialTextBox", "UIRoot/TransitionCanvas", "TutorialTextBox");
                var script = tutorialTextBox.GetComponent<TutorialTextBox>();

                var textKey = tutorials[index].Text;
                if (characterSelector != null && characterSelector.CurrentCharacter != PartnerCharacter.Jamie)
                    textKey = textKey.Replace("tutorial_", "tutorial_jerome_");

                script.SetText(I18N.GetText(textKey));
                script.SetRectWithoutCharacter(700, 200);
                script.SetTouchEnable(false);
                tutorialTextBox.transform.SetPositionXY(0, -0.72f);
                tutorialTextBox.SetActive(true);
                script.SetCursorBlink(false);
                script.PlayTween();
                MT.Tutorial.AddCleared(tutorials[index].Key);

                // Viewport coordinates in 0..1 are mapped to -1..1 for the focus centre, e.g.
                // viewport x 0.75 becomes 0.5. The radius argument is the viewport distance from
                // the screen centre to world point (0.5, 0, 0).
                var focusPosition = cameraUI.WorldToViewportPoint(pos);
                var outerPos = cameraUI.WorldToViewportPoint(Vector3.right * 0.5f);
                TransitionModule.TutorialFocus(TransitionDirection.Out, 0.3f, new Vector2(focusPosition.x * 2 - 1, focusPosition.y * 2 - 1), 0.85f, Vector3.Distance(new Vector3(0.5f, 0.5f), outerPos), Vector2.one);

                // Waits the same 0.3 seconds passed to TutorialFocus.
                yield return WaitFor.Seconds(0.3f);
            }
        }

        /// <summary>
        /// Does nothing unless a tutorial is active. Otherwise it releases the text box and chore
        /// and sets the button of each non-tutorial slot to enabled, while the tutorial slot stays
        /// disabled. It also finishes the character-select step and stops the transition focus.
        /// </summary>
        void TutorialEnd()
        {
            if (tutorialIndex == -1)
                return;

            Smart.Cleanup(ref tutorialTextBox);
            Smart.Cleanup(ref tutorialChore);

            if(boosterTutorialIndex != -1)
            {
                for(int i = 0; i < BoosterButton.Length; ++i)
                {
                    var booster = BoosterButton[i];

                    if (boosterTutorialIndex != i)
                        booster.enabled = true;
                }
            }

            if (characterSelectorTutorial)
                FinishCharacterSelectTutorial();

            tutorialIndex = -1;
            TransitionModule.Stop();
        }

        bool BlockedByTutorial()
        {
            // Both flags come from the locked-slot text box in ToggleBoosterChore.
            return isTutorialTweening || isWaitForClick;
        }

        void ShowTailorClassTooltip(int index)
        {
            if (tailorEventScript != null)
            {
                tailorEventScript.ShowTooltip(index);
            }
        }

        /// <summary>
        /// Rolls the bonus button at most once per UTC day for each stage kind. A stored 1 returns
        /// true without a date check, and this method never resets it. A stored 0 from today
        /// returns false. Otherwise it rolls again.
        /// </summary>
        bool IsStageBonusAvailable()
        {
            string isBonusAvailableKey = AVAILABLE_BONUS_MOVE_PREFIX + PlayInfo.Kind;
            string lastBonusCheckTimeKey = LAST_BONUS_CHECK_TIME_PREFIX + PlayInfo.Kind;

            int isAvailable;
            if (StashStorage.IntKeys.TryGetValue(isBonusAvailableKey, out isAvailable))
            {
                DateTime today = timeModule.UniversalTime.Date;
                if (isAvailable == 1)
                    return true;

                DateTime lastBonusCheckTime = StashStorage.GetDateTime(lastBonusCheckTimeKey, DateTime.MinValue).Date;

                if (today == lastBonusCheckTime)
                    return false;
            }
            
            // Chance by total watches: at least 100 gives 40%, at least 50 gives 30%, otherwise
            // 20%. For example, 60 watches and a rand of 25 gives 25 < 30, so the button shows and
            // 1 is stored.
            int watchCount = adModule.GetRewardedVideoTotalWatchCount();
            int rand = UnityEngine.Random.Range(0, 100);
                      
            bool showButton;
            if (watchCount >= 100)
                showButton = rand < 40;
            else if (watchCount >= 50)
                showButton = rand < 30;
            else
                showButton = rand < 20;

            // The result and the current UTC time are saved at once, so reopening the dialog the
            // same day reuses the outcome.
            StashStorage.SetInt(isBonusAvailableKey, showButton ? 1 : 0);
            StashStorage.SetDateTime(lastBonusCheckTimeKey, timeModule.UniversalTime);
            StorageModule.SaveNow<StashStorage>();

            return showButton;
        }

        /// <summary>
        /// Guarded by the flag, so repeated calls from TutorialEnd, the Swapped handler and
        /// OutAnimation act only once. FinishCall is dispatched only if the town tutorial is still
        /// at CharacterSelect.
        /// </summary>
        void FinishCharacterSelectTutorial()
        {
            if (characterSelectorTutorial == false)
                return;

            characterSelectorTutorial = false;
            Smart.Cleanup(ref tutorialTextBox);
            Smart.Cleanup(ref tutorialChore);

            if(characterSelector != null)
                characterSelector.RemoveTutorialArrow();

            if (TownTutorial.GetCurrentKind() == TownTutorial.Kind.CharacterSelect)
                new TownTutorial.FinishCall() { Kind = TownTutorial.Kind.CharacterSelect }.Dispatch(null);
        }
    } // class
} // namespace
