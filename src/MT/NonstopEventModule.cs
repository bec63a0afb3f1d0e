/*
 * Runs a recurring event tied to one world-map region. It decides from stored flags, stage number,
 * server state and season whether the event is ready, available or playable, unlocks the region,
 * and moves the player into and out of it. When a town load lands on the event region, one managed
 * chore hides the menus, may play a welcome cutscene, refreshes the event menus, then plays out
 * the last stage result and advances or resets progress. If a previously entered event no longer
 * matches the data manager, its end notice is shown once instead. Steps are chained by coroutines
 * and dispatched messages, and callers wait on MoveToEventRegionCompleted and
 * EnterProcessCompleted.
 */
using System;
using System.Collections;
using Melvezo;
using MT.Model;
using UnityEngine;

namespace MT
{
    public class NonstopEventModule : Module
    {
        /// <summary>
        /// Handled below, where it runs MoveToEventRegion as a managed chore.
        /// </summary>
        public class MoveToEventRegionCall : MessageBase
        {
        }
        /// <summary>
        /// Dispatched on every exit path of MoveToEventRegion; Result is true only after the map
        /// change to the event region has finished.
        /// </summary>
        public class MoveToEventRegionCompleted : MessageBase
        {
            public bool Result;
        }
        /// <summary>
        /// Dispatched at the very end of ProcessEnterEventRegion, after menus are shown again.
        /// </summary>
        public class EnterProcessCompleted : MessageBase
        {
        }

        [SceneObject("UIRoot/DialogCanvas")]
        private Canvas dialogCanvas;

        [Injection]
        private NonstopEventDataManager dataManager;

        [Injection]
        private WorldMapModule worldMapModule;

        [Injection]
        private TownCutscene townCutscene;

        [Injection]
        private StoryQuest storyQuest;

        [Injection]
        private TimeModule timeModule;

        [Injection]
        private TownPopupSequenceModule townPopupSequenceModule;

        [Injection]
        private TownModule townModule;

        [Injection]
        private ServerModule serverModule;

        [Injection]
        private SyncReportModule syncReportModule;

        public const string EVENT_REGION_ID                                     = "JustinStudio";
        public const string STAGE_CLEAR_CUTSCENE_NAME                           = "tc_studioStageClear";
        public const string STAGE_FAIL_CUTSCENE_NAME                            = "tc_studioStageFail";
        public const string PHASE_CLEAR_CUTSCENE_NAME                           = "tc_studioPhaseClear";
        public const string NEXT_PHASE_CUTSCENE_NAME                            = "tc_studioNextPhase";
        private const string FIRST_WELCOME_CUTSCENE_NAME                        = "tc_studioWelcome";
        private const string SEASON_FIRST_WELCOME_CUTSCENE_NAME                 = "tc_studioWelcomeSeason";
        /// <summary>
        /// Minimum SyncResources.StageNumber for IsEventReady: stage 25 fails the check, stage 26
        /// passes.
        /// </summary>
        private const int    EVENT_MIN_STAGE_LEVEL                              = 26;

        /// <summary>
        /// Event id when the last loaded town region was the event region, otherwise empty. The
        /// load handler compares its previous value with the data manager to detect an event that
        /// has ended.
        /// </summary>
        public string CurrentEventId;

        /// <summary>
        /// Wraps ProcessEnterEventRegion. It is created in OnRegistered, so IsEnterProcessRunning
        /// checks for null before registration.
        /// </summary>
        [Managed]
        private Chore enterProcessChore;

        public override void OnRegistered()
        {
            // Unlocks the region at startup if the event is already available; EventDataUpdated
            // repeats this whenever the data changes.
            TryUnlockEventRegion();
            enterProcessChore = Chore.Create(this.ProcessEnterEventRegion);
        }

        [Handler(ChoreScheme.Single)]
        private IEnumerator Handler(TownModule.LoadCompleted msg)
        {
            // The old id is read before CurrentEventId is overwritten. Example: the old id is A,
            // the manager now reports another event, and A's end notice is not yet shown, so
            // needEndNotice is true and the end notice replaces the enter process.
            var oldEventId = CurrentEventId;
            var needEndNotice = !oldEventId.IsNullOrEmpty() && !dataManager.CheckCurrentEventId(oldEventId) && !dataManager.IsEndNoticeShown(oldEventId);
            CurrentEventId = msg.RegionId == EVENT_REGION_ID ? dataManager.EventInfo.Id : String.Empty;

            // Nothing to do when the loaded region is not the event region and no end notice is
            // owed.
            if (CurrentEventId.IsNullOrEmpty() && !needEndNotice)
                yield break;

            // Keeps dialogs and cutscenes from starting while the world map is still open.
            if (worldMapModule.IsWorldMapOpened())
                yield return WaitFor.Message<WorldMapModule.WorldMapClosed>();

            if (needEndNotice)
                yield return NoticeEventEnd(oldEventId, true);
            else
            {
                // Execute starts ProcessEnterEventRegion, and yielding the chore waits on it.
                enterProcessChore.Execute();
                yield return enterProcessChore;
            }
        }

        [Handler(ChoreScheme.Single)]
        private IEnumerator Handler(WorldMapModule.UnselectableRegionClicked msg)
        {
            // Only clicks on the event region react; they show the end notice for the current id.
            if (msg.RegionId != EVENT_REGION_ID)
                yield break;

            yield return NoticeEventEnd(CurrentEventId, true);
        }

        [Handler]
        private void Handler(NonstopEventDataManager.EventDataUpdated msg)
        {
            TryUnlockEventRegion();
        }

        [Handler(ChoreScheme.SingleManaged)]
        private IEnumerator Handler(MoveToEventRegionCall call)
        {
            yield return MoveToEventRegion();
        }

        /// <summary>
        /// Ready needs four things: the event status flag, a stage number of at least
        /// EVENT_MIN_STAGE_LEVEL, and a CurrentEventId that is empty or still matches the manager.
        /// When the server is not opened, the stored last-played season must also equal the current
        /// season.
        /// </summary>
        public bool IsEventReady()
        {
            if (!dataManager.EventStatus)
                return false;

            if (SyncResources.StageNumber < EVENT_MIN_STAGE_LEVEL)
                return false;

            if (!CurrentEventId.IsNullOrEmpty() && !dataManager.CheckCurrentEventId(CurrentEventId))
                return false;

            if (!serverModule.IsOpened && BasicStorage.LastPlayedNonstopEventSeason != dataManager.CurrentSeason)
                return false;

            return true;
        }

        /// <summary>
        /// Adds the stored begin flag that NoticeEventBegin sets, so the event is not available
        /// before its begin notice.
        /// </summary>
        public bool IsEventAvailable()
        {
            if (!IsEventReady())
                return false;

            if (!BasicStorage.IsNonstopEventBegin)
                return false;

            return true;
        }

        /// <summary>
        /// Also false once every stage in the current progress is completed.
        /// </summary>
        public bool IsEventPlayable()
        {
            if (!IsEventAvailable())
                return false;

            if (dataManager.CurrentProgress.IsAllCompleted)
                return false;

            return true;
        }

        public bool IsEnterProcessRunning()
        {
            // False both before OnRegistered creates the chore and when it is idle.
            return enterProcessChore != null && enterProcessChore.IsExecuting;
        }

        /// <summary>
        /// On every path it dispatches MoveToEventRegionCompleted exactly once. The result is false
        /// when the event is unavailable, or when the world map is locked, after an info dialog.
        /// Otherwise it hides the menus, changes the map and reports true.
        /// </summary>
        public IEnumerator MoveToEventRegion()
        {
            if (!IsEventAvailable())
            {
                new MoveToEventRegionCompleted
                {
                    Result = false,
                }.Dispatch();
                yield break;
            }

            if (!WorldMapMenu.IsWorldMapUnlocked())
            {
                var dialog = BasicDialog.Show(I18N.GetText("desc_studioUnlock_1"), I18N.GetText("desc_studioUnlock_2"), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
                yield return DialogEx.WaitForClose(dialog);
                new MoveToEventRegionCompleted
                {
                    Result = false,
                }.Dispatch();
                yield break;
            }

            SetMenuAndStatusVisible(false);
            yield return worldMapModule.ChangeTo(NonstopEventModule.EVENT_REGION_ID, null, true, false, false);

            new MoveToEventRegionCompleted
            {
                Result = true,
            }.Dispatch();
        }

        public IEnumerator ExitFromEventRegion(bool keepExternalState = false, bool backToLastRegion = true)
        {
            // keepExternalState leaves menu and status visibility to the caller, as NoticeEventEnd
            // does.
            if (!keepExternalState)
                SetMenuAndStatusVisible(false);

            // Falls back to a fixed region id when backToLastRegion is false or no last region is
            // known.
            var regionId = backToLastRegion ? townModule.GetLastRegionId() : "JamieHouse";
            yield return worldMapModule.ChangeTo(!regionId.IsNullOrEmpty() ? regionId : "JamieHouse", null, true, false, true);

            if (!keepExternalState)
                SetMenuAndStatusVisible(true);
        }

        public IEnumerator PlayStage()
        {
            // With no usable battery a purchase is offered. The lambda sets result only on
            // success, so a cancelled purchase ends here without opening a stage.
            if (!BatteryPack.CanUse(ConsumeType.BatteryStage))
            {
                var result = false;
                Action funcOnSuccess = () =>
                {
                    result = true;
                    SoundModule.PlaySound("AddLife");
                };
                yield return BatteryPack.Buy(funcOnSuccess);

                if (!result)
                    yield break;
            }

            new StageSelectionCanvasController.OpenStageCall
            {
                // Level is zero-based here: level 0 opens stage 1.
                StageNumber = dataManager.CurrentProgress.Level + 1,
                Group = GetCurrentStageGroupName(),
            }.Dispatch();
        }

        public IEnumerator NoticeEventBegin(string id)
        {
            yield return ShowNoticeDialog(PhotoStudioInfoDialog.DialogType.Begin, id, true);
            // The notice date and begin flag are saved only after the dialog starts closing.
            BasicStorage.LastAutoPopNonstopEventDate = timeModule.UniversalTime;
            BasicStorage.IsNonstopEventBegin = true;
            StorageModule.Save<BasicStorage>();

            // After a confirmed dialog it waits for the move result. If the move succeeded and the
            // enter process is running, it also waits for that process to finish.
            if (Dialog.CurrentDialog.IsConfirmed)
            {
                var msg = WaitFor.Message<MoveToEventRegionCompleted>();
                yield return msg;

                if (msg.Message.Result && IsEnterProcessRunning())
                    yield return WaitFor.Message<EnterProcessCompleted>();
            }
        }

        public IEnumerator NoticeEventEnd(string id, bool menuHideInstantly = false)
        {
            // Menus are toggled only when no town popup sequence is running; otherwise their
            // visibility is left alone.
            var needMenuStatusChange = !townPopupSequenceModule.IsSequenceRunning();

            if (needMenuStatusChange)
                SetMenuAndStatusVisible(false, menuHideInstantly);

            yield return ShowNoticeDialog(PhotoStudioInfoDialog.DialogType.End, id, false);
            // Marked after the dialog has fully closed, so the load handler does not show this
            // notice again.
            dataManager.SetEndNoticeShown(id);

            if (townModule.GetCurrentRegionId() == EVENT_REGION_ID)
                yield return ExitFromEventRegion(true, false);

            if (needMenuStatusChange)
                SetMenuAndStatusVisible(true);
        }

        public IEnumerator NoticeEventInfo(string id)
        {
            yield return ShowNoticeDialog(PhotoStudioInfoDialog.DialogType.Info, id);
        }

        public void TryUnlockEventRegion()
        {
            // Does nothing when the event is unavailable; nothing here locks the region again.
            if (!IsEventAvailable())
                return;

            storyQuest.UnlockRegion(EVENT_REGION_ID);
        }

        public IEnumerator ShowRewardDialog(bool isGained)
        {
            // Rewards are looked up for Phase + 1, so phase 0 reads reward entry 1. isGained picks
            // the text keys for the message and button.
            var rewardData = EventRewardDB.Get(dataManager.EventInfo.Id, dataManager.EventInfo.Type, dataManager.CurrentProgress.Phase + 1);
            var rewardDialog = RewardDialog.Show(rewardData, I18N.GetText(isGained ? "desc_studioClear_1" : "desc_studioReward_2"), I18N.GetText(isGained ? "desc_specialLevel_04" : "btn_ok"), DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside | DialogOptions.ChildDialog);
            yield return rewardDialog.WaitForClosing();
        }

        private IEnumerator TryPlayWelcomeCutscene()
        {
            var cutsceneId = String.Empty;

            // Plays the first welcome when no season is stored, the season welcome when the stored
            // season differs, and nothing otherwise. The season is stored only after the cutscene
            // ends.
            if (BasicStorage.LastPlayedNonstopEventSeason.IsNullOrEmpty())
                cutsceneId = FIRST_WELCOME_CUTSCENE_NAME;
            else if (BasicStorage.LastPlayedNonstopEventSeason != dataManager.CurrentSeason)
                cutsceneId = SEASON_FIRST_WELCOME_CUTSCENE_NAME;

            if (cutsceneId.IsNullOrEmpty())
                yield break;

            yield return townCutscene.Play(cutsceneId, true);

            BasicStorage.LastPlayedNonstopEventSeason = dataManager.CurrentSeason;
        }

        private string GetCurrentStageGroupName()
        {
            string groupName;
            // Maps phase 0, 1 and 2 to three group prefixes, then appends Group + 1 padded to two
            // digits. Phase 1 with Group 4 gives NonstopB_G05; any other phase throws
            // ArgumentOutOfRangeException.
            switch (dataManager.CurrentProgress.Phase)
            {
                case 0:
                    groupName = "NonstopA";
                    break;
                case 1:
                    groupName = "NonstopB";
                    break;
                case 2:
                    groupName = "NonstopC";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return $"{groupName}_G{dataManager.CurrentProgress.Group + 1:D2}";
        }

        private IEnumerator ProcessEnterEventRegion()
        {
            // Order matters. Menus hide instantly before the welcome cutscene, the event menus get
            // info and progress before the result animations use them, and the completion message
            // follows the menus being shown again.
            SetMenuAndStatusVisible(false, true);
            yield return this.TryPlayWelcomeCutscene();

            new EventTimeStatus.SetEventInfoCall
            {
                EventInfo = dataManager.EventInfo,
            }.Dispatch();
            new NonstopEventInfoMenu.SetEventProgressCall().Dispatch();
            new PlayNonstopEventMenu.UpdateValueCall().Dispatch();

            yield return this.ProcessStageResult();
            SetMenuAndStatusVisible(true);
            new EnterProcessCompleted().Dispatch();
        }

        private void SetMenuAndStatusVisible(bool visible, bool instantApply = false)
        {
            TownCanvasController.SetBlockStatus(!visible);
            new PlayerStatus.SetVisibleCall { VisibleStatus = visible ? StatusType.All : StatusType.None, IsInstant = instantApply }.Dispatch();
            new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = visible ? MenuType.All : MenuType.None, IsInstant = instantApply, ChangeEnable = true }.Dispatch();
        }

        private IEnumerator ProcessStageResult()
        {
            // Returns early when everything is completed, or when the last stage was neither
            // cleared nor failed.
            if (dataManager.CurrentProgress.IsAllCompleted)
                yield break;
            if (!dataManager.CurrentProgress.IsStageCleared && !dataManager.CurrentProgress.IsStageFailed)
                yield break;

            // Captured before SetNextLevel or ResetLevel change progress, so the report carries
            // both the before and after values.
            var prevPhase = dataManager.CurrentProgress.Phase;
            var prevLevel = dataManager.CurrentProgress.Level;
            var isStageCleared = dataManager.CurrentProgress.IsStageCleared;
            
            if (dataManager.CurrentProgress.IsStageCleared)
            {
                yield return townCutscene.Play(STAGE_CLEAR_CUTSCENE_NAME, true);

                yield return ShowUpdateProgressAnimation(NonstopEventInfoMenu.ProgressUIType.Film, true);

                // On a phase's last level, the phase-clear cutscene, giftbox animation and reward
                // come before SetNextLevel. Then the completion notice plays on the last phase, or
                // the next-phase cutscene otherwise.
                if (dataManager.IsLastLevel())
                {
                    yield return townCutscene.Play(PHASE_CLEAR_CUTSCENE_NAME, true);
                    yield return ShowUpdateProgressAnimation(NonstopEventInfoMenu.ProgressUIType.Giftbox, false);
                    yield return GainPhaseClearReward();

                    if (dataManager.IsLastPhase())
                        yield return ShowNoticeDialog(PhotoStudioInfoDialog.DialogType.Complete, CurrentEventId);
                    else
                        yield return townCutscene.Play(NEXT_PHASE_CUTSCENE_NAME, true);
                }

                dataManager.SetNextLevel();
            }
            else if (dataManager.CurrentProgress.IsStageFailed)
            {
                // At level 0 the fail cutscene and film animation are skipped; the level is reset
                // in both cases.
                if (0 < dataManager.CurrentProgress.Level)
                {
                    yield return townCutscene.Play(STAGE_FAIL_CUTSCENE_NAME, true);
                    yield return ShowUpdateProgressAnimation(NonstopEventInfoMenu.ProgressUIType.Film, true);
                }

                dataManager.ResetLevel();
            }

            syncReportModule.ReportPhotoStudioPlayed(dataManager.CurrentProgress.Group, prevPhase, dataManager.CurrentProgress.Phase, prevLevel, dataManager.CurrentProgress.Level, isStageCleared);
            new NonstopEventInfoMenu.SetEventProgressCall().Dispatch();
            new PlayNonstopEventMenu.UpdateValueCall().Dispatch();
        }

        /// <summary>
        /// Resumes only after an UpdateProgressCompleted message arrives.
        /// </summary>
        private IEnumerator ShowUpdateProgressAnimation(NonstopEventInfoMenu.ProgressUIType progressUIType, bool keepMenuShown)
        {
            new NonstopEventInfoMenu.UpdateProgressCall
            {
                ProgressUIType = progressUIType,
                KeepMenuShown = keepMenuShown,
            }.Dispatch();
            yield return WaitFor.Message<NonstopEventInfoMenu.UpdateProgressCompleted>();
        }

        private IEnumerator ShowNoticeDialog(PhotoStudioInfoDialog.DialogType type, string id, bool breakAtClosing = false)
        {
            var dialog = PhotoStudioInfoDialog.Show(type, id, DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);

            // NoticeEventBegin passes true to continue at WaitForClosing; the end notice waits for
            // WaitForClose.
            if (breakAtClosing)
                yield return dialog.WaitForClosing();
            else
                yield return dialog.WaitForClose();
        }

        private IEnumerator GainPhaseClearReward()
        {
            UICharacterEffect uiCharacterEffect = new UICharacterEffect();
            uiCharacterEffect.Setup();
            // Sorting order one above the dialog canvas draws the character over the reward
            // dialog.
            new UICharacterEffect.Show { ShowLeft = false, RightCharacterId = "justin", RightAnimation = CharacterAnimation.AnimType.Joy1, RightAnimationLoop = CharacterAnimation.AnimType.Standing, SortingOrder = dialogCanvas.sortingOrder + 1 }.Dispatch();

            yield return ShowRewardDialog(true);

            // Granted after the reward dialog and before SetNextLevel, using the phase that is
            // still current.
            GainEventReward(dataManager.CurrentProgress.Phase);
            new UICharacterEffect.Hide().Dispatch();
            
            // Waits for both a dialog-closed message and the effect's hidden message before
            // returning to ProcessStageResult.
            yield return WaitFor.All(WaitFor.Message<Dialog.Closed>(), WaitFor.Message<UICharacterEffect.Hidden>());
        }

        private void GainEventReward(int phase)
        {
            // Skips granting when the event is not playable, for example when progress is already
            // all completed.
            if (!IsEventPlayable())
                return;

            dataManager.GainEventReward(phase);
        }
    }
}
