/*
 * Runs the chain of popups shown on entering town, one stage at a time in the order of the
 * Sequence enum. A TownTutorial.Begin message with no tutorial starts PlaySequence as a chore,
 * which steps Current through the stages with ChangeSequence and announces each change with
 * CurrentSequence. Before each popup it waits in WaitForNextSequenceReady until CheckWait finds no
 * dialog, tutorial, cutscene or forced wait active. Each popup helper records its stage in
 * popupShownSet when something was shown, and later helpers read that set to skip or to request
 * update-only work, so at most one main popup tends to appear per stage. The run ends by restoring
 * the town menu, counting the run and dispatching Finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using TOYSDK;
using UnityEngine;
using UnityEngine.UI;
using NPA;

namespace MT
{
    public partial class TownPopupSequenceModule : Module
    {
        /// <summary>
        /// Stages are compared numerically in ChangeSequence, so members must stay in play order.
        /// </summary>
        public enum Sequence
        {
            None,
            Tutorials,
            Popups,
            RegularEvents,
            SeasonEvents,
            BasicOffers,
            OtherPopups,
            TodoList,
            End
        }

        /// <summary>
        /// Dispatched by ChangeSequence each time Current moves to a different stage.
        /// </summary>
        public class CurrentSequence : MessageBase
        {
            public Sequence Sequence;
        }

        /// <summary>
        /// Sets isForceWait, which makes CheckWait hold the sequence until ForceWaitEnd arrives.
        /// </summary>
        public class ForceWaitBegin : MessageBase
        {
        }

        public class ForceWaitEnd : MessageBase
        {
        }

        /// <summary>
        /// Stops the running chore and blocks any later Begin message from starting a new one.
        /// </summary>
        public class ForceBreak : MessageBase
        {
        }

        public class Finished : MessageBase
        {
        }

        public static bool IsMainStageCleared = false;

        /// <summary>
        /// Only its active state is read, by AnyCustomDialogVisible, to skip dialog lookups when
        /// the canvas is off.
        /// </summary>
        [SceneObject("UIRoot/CustomDialogCanvas")]
        RectTransform customDialogCanvasRt;

        [Injection] ToyModule toyModule;
        [Injection] DialogModule dialogModule;
        [Injection] TownModule townModule;
        [Injection] MailModule mailModule;
        [Injection] SpecialOfferModule specialOfferModule;
        [Injection] StageProgressModule stageProgressModule;
        [Injection] ServerModule serverModule;

        #region Instance Fields

        public Sequence Current { get; protected set; }

        /// <summary>
        /// Read by RunwayLevel together with the stage number limit.
        /// </summary>
        public static bool IsRunwayStageCleared;
        public static int ExecutionCount;

        /// <summary>
        /// Stages in which at least one popup was shown; later helpers in the same stage use it to
        /// skip their popup or to pass updateOnly.
        /// </summary>
        EnumHashSet<Sequence> popupShownSet = new EnumHashSet<Sequence>();

        /// <summary>
        /// Holds the running PlaySequence chore; a non-null value also keeps the Begin handler from
        /// starting a second run.
        /// </summary>
        [Managed] Chore sequenceChore;
        bool isForceWait;
        bool isForceBroken;
        bool isFromTitle;

        #endregion

        #region Module Overridings

        public override void OnRegistered()
        {
            Current = Sequence.None;

            var appStateModule = GameSystem.FindModule<AppStateModule>();
            // Captured once at registration; when true, RegularEvents skips its second pass and
            // SeasonEvents and BasicOffers may go update-only.
            isFromTitle = (appStateModule.LastState == AppStateModule.State.Title);
        }

        public override void OnUnregistering()
        {
        }

        [Handler]
        void Handler(TownTutorial.Begin msg) // 튜토리얼 처리 후
        {
            // The first Begin message moves None to Tutorials; later messages leave Current alone
            // because ChangeSequence accepts the same stage.
            if (Current == Sequence.None)
                ChangeSequence(Sequence.Tutorials);

            // Returns once the sequence has moved past Tutorials or a chore already exists, so
            // only one run is ever started.
            if (Current != Sequence.Tutorials || sequenceChore != null)
                return;

            // A real tutorial is running, so the town buy prompts for hearts and battery packs are
            // cancelled for this visit.
            if (msg.Kind != TownTutorial.Kind.None)
            {
                Heart.BuyAtTown = false;
                BatteryPack.BuyAtTown = false;
            }

            // Only a message with no tutorial starts the run, and not after a ForceBreak.
            if (msg.Kind == TownTutorial.Kind.None && !isForceBroken)
            {
                sequenceChore = Chore.Execute(PlaySequence);
            }
        }

        [Handler]
        void Handler(ForceWaitBegin msg)
        {
            isForceWait = true;
        }

        [Handler]
        void Handler(ForceWaitEnd msg)
        {
            isForceWait = false;
        }

        [Handler]
        void Handler(ForceBreak msg)
        {
            // Cleans up the chore reference; Current stays at whatever stage it had reached, so
            // IsSequenceEnd keeps returning false.
            Smart.Cleanup(ref sequenceChore);
            isForceBroken = true;
        }

        #endregion

        #region Statics

        public bool IsSequenceRunning()
        {
            return (sequenceChore != null && sequenceChore.IsExecuting);
        }

        public static bool IsSequenceEnd()
        {
            // Returns true when the module is not registered, so callers waiting for the end are
            // not blocked.
            var module = GameSystem.FindModule<TownPopupSequenceModule>();
            if (module == null)
                return true;

            return (module.Current == Sequence.End);
        }

        #endregion

        #region Utilities

        void ChangeSequence(Sequence sequence)
        {
            // Allows staying on the current stage or moving exactly one forward; for example from
            // Popups (2) to RegularEvents (3) passes, while Popups to SeasonEvents (4) logs an
            // error and leaves Current unchanged.
            if (sequence < Current || (Current + 1) < sequence)
            {
                Debug.LogErrorFormat("Sequence Skipped Before = {0} / After = {1}", Current, sequence);
                return;
            }

            // The message is only sent on a real change, so repeated calls for the same stage
            // dispatch nothing.
            if (Current != sequence)
            {
                new CurrentSequence { Sequence = sequence }.Dispatch();
            }

            Current = sequence;
        }

        IEnumerator PlaySequence()
        {
            ChangeSequence(Sequence.Popups);
            // Hides the town menu instantly while popups play; it is restored with MenuType.All at
            // the end.
            new TownMenu.SetVisibleCall() { Tag = ToString(), VisibleStatus = MenuType.None, IsInstant = true, ChangeEnable = true }.Dispatch();

            // 팝업 보여지기 전에 약간의 딜레이를 부여 (복귀 후 튜토리얼 이미지 보임 방지)
            var beforeTime = Time.time;
            // Loops frame by frame until more than 0.1 seconds of Time.time have passed.
            while (0.1f >= (Time.time - beforeTime))
                yield return WaitFor.Update();

            yield return RegularEvents();
            yield return SeasonEvents();
            yield return BasicOffers();
            yield return OtherPopups();
            ChangeSequence(Sequence.TodoList);
            yield return WaitForNextSequenceReady();
            yield return TodoList();

            ChangeSequence(Sequence.End);
            new TownMenu.SetVisibleCall() { Tag = ToString(), VisibleStatus = MenuType.All, ChangeEnable = true }.Dispatch();
            // Counted before Finished is dispatched, so listeners already see the new count.
            ++ExecutionCount;
            new Finished().Dispatch();
        }

        IEnumerator RegularEvents()
        {
            var sequence = Sequence.RegularEvents;
            ChangeSequence(sequence);

            yield return WaitForNextSequenceReady();
            // The first pass uses finish set to true, which lets end-of-event notices through even
            // when the stage already has a shown popup.
            yield return ButterflyCollectingEvent(sequence, true);

            yield return WaitForNextSequenceReady();
            yield return NonstopEvent(sequence, true);

            yield return WaitForNextSequenceReady();
            yield return TailorClassEvent(sequence, true);

            yield return WaitForNextSequenceReady();
            // Asks the event manager to show its event popup and waits for its reply; the result
            // is not recorded in popupShownSet.
            var req = new EventManagerModule.DisplayEventPopupRequest();
            yield return WaitFor.Reply(req);

            // The start-of-event pass and attendance check run only when the town was not entered
            // from the title screen; their order differs from the first pass.
            if (!isFromTitle)
            {
                // 매일 접속 이벤트 (마지막에 보여짐)
                yield return WaitForNextSequenceReady();
                yield return ButterflyCollectingEvent(sequence, false);

                yield return WaitForNextSequenceReady();
                yield return TailorClassEvent(sequence, false);

                yield return WaitForNextSequenceReady();
                yield return NonstopEvent(sequence, false);

                yield return WaitForNextSequenceReady();
                yield return CheckAttendance(sequence);
            }
        }

        IEnumerator SeasonEvents()
        {
            var sequence = Sequence.SeasonEvents;
            ChangeSequence(sequence);

            // 같은 팝업은 두번 보여지지 않기 위해서.
            // 타이틀에서 복귀 후 아래 로직의 팝업이 보일 때까지 애니메이션 재생
            bool updateOnly = isFromTitle && IsPopupShownSequence(Sequence.RegularEvents);

            yield return WaitForNextSequenceReady();
            yield return LimitedCostume(sequence);

            // Once any popup of this stage has been shown, the following requests only update and
            // do not open a dialog.
            updateOnly = updateOnly || IsPopupShownSequence(sequence);

            yield return WaitForNextSequenceReady();
            yield return LimitedOffer(sequence, updateOnly);

            updateOnly = updateOnly || IsPopupShownSequence(sequence);

            yield return WaitForNextSequenceReady();
            yield return SpecialCostume(sequence, updateOnly);
        }

        IEnumerator BasicOffers()
        {
            var sequence = Sequence.BasicOffers;
            ChangeSequence(sequence);

            // 같은 팝업은 두번 보여지지 않기 위해서.
            // 타이틀에서 복귀 후 아래 로직의 팝업이 보일 때까지 애니메이션 재생
            bool updateOnly = isFromTitle && IsPopupShownSequence(Sequence.RegularEvents);
            // A shown SeasonEvents popup also turns this stage update-only, so at most one offer
            // dialog follows the season stage.
            updateOnly = updateOnly || IsPopupShownSequence(Sequence.SeasonEvents);

            yield return WaitForNextSequenceReady();
            yield return SpecialOffer(sequence, updateOnly);

            updateOnly = updateOnly || IsPopupShownSequence(sequence);

            yield return WaitForNextSequenceReady();
            yield return PiggyBank(sequence, updateOnly);
        }

        IEnumerator OtherPopups()
        {
            ChangeSequence(Sequence.OtherPopups);
            yield return WaitForNextSequenceReady();
            // Each helper here checks popupShownSet itself, so the first one that shows a popup
            // makes most later ones skip.
            yield return InfiniteHeartUse(Sequence.OtherPopups);
            yield return WaitForNextSequenceReady();
            yield return ComebackReward(Sequence.OtherPopups);
            yield return WaitForNextSequenceReady();
            yield return BuyHeart(Sequence.OtherPopups);
            yield return WaitForNextSequenceReady();
            yield return BuyBatteryPack(Sequence.OtherPopups);
            yield return WaitForNextSequenceReady();
            yield return FacebookSuggest(Sequence.OtherPopups);
            yield return WaitForNextSequenceReady();
            yield return Evaluation(Sequence.OtherPopups);
            yield return WaitForNextSequenceReady();
            yield return RunwayLevel(Sequence.OtherPopups);
        }

        IEnumerator InfiniteHeartUse(Sequence s)
        {
            if (IsPopupShownSequence(s))
                yield break;

            // Runs the chore and reads its boolean result; true marks the stage as shown.
            var c = ChoreReturn.Call<bool>(InfiniteHeartUseChore());
            yield return c;
            if (c.Value)
                AddPopupShownSequence(s);
        }

        IEnumerator LimitedCostume(Sequence s)
        {
            // The stage is marked shown and the flag cleared whenever the flag was set, even if
            // the menu was missing, not on sale or fully collected and no dialog appeared.
            if (LimitedCostumeMenu.NeedAutoPopUp)
            {
                if (EntitySystem.Get<LimitedCostumeMenu>() is var limitedCostumeMenu &&
                    limitedCostumeMenu != null &&
                    limitedCostumeMenu.IsOnSale() &&
                    !limitedCostumeMenu.IsAllCollected())
                {
                    var dialog = limitedCostumeMenu.ShowEventDialog;
                    yield return dialog.WaitForClose();
                }
                LimitedCostumeMenu.NeedAutoPopUp = false;
                AddPopupShownSequence(s);
            }
        }

        IEnumerator LimitedOffer(Sequence s, bool updateOnly)
        {
            // Success from the offer module marks the stage, which makes SeasonEvents pass
            // updateOnly to SpecialCostume.
            var req = new SpecialOfferModule.OpenLimitedOfferReq { UpdateOnly = updateOnly };
            yield return WaitFor.Reply(req);
            if (req.Success)
                AddPopupShownSequence(s);
        }

        IEnumerator SpecialCostume(Sequence s, bool updateOnly)
        {
            var req = new SpecialCostumeEventModule.OpenDialogReq { UpdateOnly = updateOnly };
            yield return WaitFor.Reply(req);
            if (req.Success)
                AddPopupShownSequence(s);
        }

        IEnumerator SpecialOffer(Sequence s, bool updateOnly)
        {
            var req = new SpecialOfferModule.OpenSpecialOfferReq { UpdateOnly = updateOnly };
            yield return WaitFor.Reply(req);
            if (req.Success)
                AddPopupShownSequence(s);
        }

        IEnumerator PiggyBank(Sequence s, bool updateOnly)
        {
            // Update is always requested; NotOpen keeps the dialog closed when an earlier popup in
            // this stage was shown.
            var req = new PiggyBankModule.OpenDialogReq { Update = true, NotOpen = updateOnly };
            yield return WaitFor.Reply(req);
            if (req.Success)
                AddPopupShownSequence(s);
        }

        IEnumerator TodoList()
        {
            StoryQuest storyQuest = Melvezo.GameSystem.FindModule<StoryQuest>();
            // True when the main stage is cleared, level 4 is cleared and the level set in
            // TutorialOptions is not yet cleared.
            bool isTutorialLevel = IsMainStageCleared && Level.IsCleared(4) && !Level.IsCleared(Model.TutorialOptions.AutoQuestListPopUpLevelUntil);
            // The episode first quest notice is only considered on the first run since the static
            // counter started.
            bool needEpisodeFirstQuestNotice = ExecutionCount == 0 ? storyQuest.HasEpisodeFirstQuest() : false;
            if (isTutorialLevel || needEpisodeFirstQuestNotice)
            {
                TownStoryDialogV2.ShowDialog();
                // Waits for the dialog's close message rather than a dialog handle.
                yield return WaitFor.Message<TownStoryDialogV2.DialogClosed>();
                AddPopupShownSequence(Sequence.TodoList);
            }
        }

        IEnumerator ComebackReward(Sequence s)
        {
            if (IsPopupShownSequence(s))
                yield break;

            var req = new ComebackRewardModule.Check();
            yield return WaitFor.Reply(req);
            if (req.Success)
            {
                AddPopupShownSequence(s);
            }
        }

        IEnumerator RunwayLevel(Sequence s)
        {
            if (IsPopupShownSequence(s))
                yield break;

            // Marks the stage before dispatching so the popup counts as shown even while it is
            // still playing; the wait ends on the menu's finished message.
            if (IsRunwayStageCleared && SyncResources.StageNumber > stageProgressModule.MainStageNumberLimit)
            {
                AddPopupShownSequence(s);

                new PlayRepeatStageMenu.PlayCurrentStageCall().Dispatch();
                yield return WaitFor.Message<PlayRepeatStageMenu.RunwayLevelPopupFinished>();
            }
        }

        IEnumerator CheckAttendance(Sequence s)
        {
            // FromPopupSequence tells the attendance module the check comes from this chain;
            // Success marks the stage.
            var req = new AttendanceModule.CheckAttendanceRequest { FromPopupSequence = true };
            yield return Melvezo.WaitFor.Reply(req);
            if (req.Success)
            {
                AddPopupShownSequence(s);
            }
        }

        IEnumerator BuyHeart(Sequence s)
        {
            // When another popup already showed in this stage the buy prompt is skipped and its
            // flag cleared, so it does not come back later.
            if (IsPopupShownSequence(s))
            {
                Heart.BuyAtTown = false;
                yield break;
            }

            var c = ChoreReturn.Call<bool>(BuyHeartAtTownStart());
            yield return c;
            if (c.Value)
                AddPopupShownSequence(s);
        }

        IEnumerator BuyBatteryPack(Sequence s)
        {
            if (IsPopupShownSequence(s))
            {
                BatteryPack.BuyAtTown = false;
                yield break;
            }

            var c = ChoreReturn.Call<bool>(BuyBatteryPackAtTownStart());
            yield return c;
            if (c.Value)
                AddPopupShownSequence(s);
        }

        IEnumerator FacebookSuggest(Sequence s)
        {
            if (IsPopupShownSequence(s))
                yield break;

            // Only offered when the server has no SNS id for the user.
            if (StringExtMethod.IsNullOrEmpty(serverModule.SnsId))
            {
                var c = ChoreReturn.Call<bool>(FacebookSuggestChore());
                yield return c;
                if (c.Value)
                    AddPopupShownSequence(s);
            }
        }

        IEnumerator Evaluation(Sequence s)
        {
            // Unlike the other helpers this has no early skip; EvaluationChore checks the shown
            // set itself so it can reserve the prompt for a later run.
            var c = ChoreReturn.Call<bool>(EvaluationChore(s));
            yield return c;
            if (c.Value)
                AddPopupShownSequence(s);
        }

        IEnumerator NonstopEvent(Sequence s, bool finish = false)
        {
            // With finish false a stage that already showed a popup skips the start notice; with
            // finish true the check is skipped so end notices still appear.
            if (!finish && IsPopupShownSequence(s))
                yield break;

            var dataManager = Melvezo.GameSystem.FindModule<NonstopEventDataManager>();
            var module = Melvezo.GameSystem.FindModule<NonstopEventModule>();

            // Shows the end notice for the last played season when that season is not the current
            // event and its end notice was not shown yet.
            if (finish
                && !StringExtMethod.IsNullOrEmpty(Model.BasicStorage.LastPlayedNonstopEventSeason)
                && !dataManager.CheckCurrentEventId(Model.BasicStorage.LastPlayedNonstopEventSeason)
                && !dataManager.IsEndNoticeShown(Model.BasicStorage.LastPlayedNonstopEventSeason))
            {
                yield return module.NoticeEventEnd(Model.BasicStorage.LastPlayedNonstopEventSeason);
                AddPopupShownSequence(s);
            }
            // Shows the begin notice when the event is ready but not yet available, except in one
            // excluded region id.
            if (!finish
                && module.IsEventReady()
                && !module.IsEventAvailable()
                && townModule.GetCurrentRegionId() != "JustinStudio")
            {
                yield return module.NoticeEventBegin(dataManager.CurrentSeason);
                AddPopupShownSequence(s);
            }
        }

        IEnumerator ButterflyCollectingEvent(Sequence s, bool finish = false)
        {
            if (!finish && IsPopupShownSequence(s))
                yield break;

            // FinishOnly limits the dialog to its end-of-event form on the first pass of
            // RegularEvents.
            var req = new ButterflyCollectingEventModule.OpenDialogReq { FinishOnly = finish };
            yield return WaitFor.Reply(req);
            if (req.Success)
            {
                AddPopupShownSequence(s);
            }
        }

        IEnumerator TailorClassEvent(Sequence s, bool finish = false)
        {
            if (!finish && IsPopupShownSequence(s))
                yield break;

            var req = new TailorClassEventModule.OpenDialogReq { FinishOnly = finish };
            yield return WaitFor.Reply(req);
            if (req.Success)
            {
                AddPopupShownSequence(s);
            }
        }

        #endregion

        [DevCommand("MT TOWN", "Popup Stuck Debug")]
        void PopupStuckDebug()
        {
            // Logs every wait condition once so a stuck sequence can be traced to the one still
            // holding it.
            CheckWait(true);
        }
        IEnumerator WaitForNextSequenceReady()
        {
            while (true)
            {
                // Always yields at least one frame before checking, so each popup starts on a
                // fresh frame even when nothing is blocking.
                yield return WaitFor.Update();
                if (!CheckWait())
                    break;
            }
        }
        /// <summary>
        /// Returns true while anything should hold the sequence; the order of checks only matters
        /// for speed, since any one true condition is enough.
        /// </summary>
        bool CheckWait(bool debug = false)
        {
            var townCutscene = GameSystem.FindModule<TownCutscene>();
            var nonstop = GameSystem.FindModule<NonstopEventModule>();
            var canvasController = GameSystem.FindModule<RunwayCanvasController>();
            if (debug)
                Debug.LogFormat("!!!!! {0} {1} {2} {3} {4} {5} {6} {7}", Current, isForceWait, dialogModule.AnyVisible(), AnyCustomDialogVisible(), TownTutorial.IsRunning(), (townCutscene != null && townCutscene.IsOnPlaying()), nonstop.IsEnterProcessRunning(), (canvasController != null && canvasController.IsVisible));

            // A forced wait from ForceWaitBegin holds the sequence regardless of what is on
            // screen.
            if (isForceWait)
                return true;

            if (dialogModule.AnyVisible())
                return true;

            if (AnyCustomDialogVisible())
                return true;

            if (TownTutorial.IsRunning())
                return true;

            if (townCutscene != null && townCutscene.IsOnPlaying())
                return true;

            if (nonstop.IsEnterProcessRunning())
                return true;

            if (canvasController != null && canvasController.IsVisible)
                return true;

            return false;
        }

        [DevCommand("MT TOWN", "Evaluation Popup")]
        void EvaluationPopupTest()
        {
            // Passes an empty reason, so SendEvaluationLog returns early and neither logs nor sets
            // IsEvaluated.
            Chore.Execute(ShowEvaluationDialog, string.Empty);
        }

        [DevCommand("MT TOWN", "코스튬 뷰 보기")]
        IEnumerator DevCostumeView()
        {
            // Waits for the user to enter part of a PID; cancelling or leaving it empty ends the
            // command.
            var dialog = InputDialog.Show("코스튬 뷰 보기", "PID의 일부를 입력해주세요", "확인", "취소", DialogOptions.AutoClose);
            yield return dialog.WaitForClose();
            if (!dialog.IsConfirmed || StringExtMethod.IsNullOrEmpty(dialog.Input))
                yield break;

            var billingModule = Melvezo.GameSystem.FindModule<BillingModule>();
            string pid = null;
            // Takes the first pay item whose Id contains the input and uses its ProductId; no
            // match ends the command.
            foreach (var item in billingModule.PayItems)
            {
                if (item.Id.Contains(dialog.Input))
                {
                    pid = item.ProductId;
                    break;
                }
            }
            if (StringExtMethod.IsNullOrEmpty(pid))
                yield break;

            specialOfferModule.ShowCostumeView(pid);
        }

        #region Utility

        bool AnyCustomDialogVisible()
        {
            // An inactive canvas means none of the custom dialogs can be showing, so the module
            // lookups are skipped.
            if (!customDialogCanvasRt.GetActiveSelf())
                return false;

            var storyDialog = GameSystem.FindModule<TownStoryDialogV2>();
            var mailBoxModule = GameSystem.FindModule<MailBoxDialog>();
            var gameSettingModule = GameSystem.FindModule<GameSettingDialog>();

            // Each dialog is only checked when its module is registered.
            if ((storyDialog != null && storyDialog.IsActive) ||
                (mailBoxModule != null && mailBoxModule.IsActive()) ||
                (gameSettingModule != null && gameSettingModule.IsActive()))
                return true;

            return false;
        }

        bool IsPopupShownSequence(Sequence s)
        {
            return popupShownSet.Contains(s);
        }

        void AddPopupShownSequence(Sequence s)
        {
            // Adding an already recorded stage is a no-op.
            if (!popupShownSet.Contains(s))
                popupShownSet.Add(s);
        }

        IEnumerator<ChoreReturn<bool>> FacebookSuggestChore()
        {
            // When the test option is on, every gate below is bypassed and the dialog is always
            // shown.
            if (!Model.TownOptions.FacebookSuggestTest)
            {var n = TimeModule.Now();

                // Skipped on PC builds and when not running as a player build.
                if (UnityPlatform.IsForPC || !UnityPlatform.IsPlayer)
                    yield break;

                // 페이스북 사용중이면 아웃
                if (toyModule.IsSnsConnected(NPSnsType.Facebook))
                    yield break;

                // Each check below ends the chore with no result, so the caller does not mark the
                // stage.
                if (SyncResources.StageNumber < Model.TownOptions.FacebookSuggestMinLevel)
                    yield break;

                // Stops once the stored suggest count reaches 5.
                if (Model.BasicStorage.FacebookSuggestCount >= 5)
                    yield break;

                // Shows only when the last play time is today and no suggestion was made today;
                // year and day-of-year are compared, so a one-year gap on the same calendar day
                // does not match.
                if (Model.BasicStorage.LastPlayTime.Year != n.Year || Model.BasicStorage.LastPlayTime.DayOfYear != n.DayOfYear
                    || (Model.BasicStorage.LastFacebookSuggestTime.Year == n.Year && Model.BasicStorage.LastFacebookSuggestTime.DayOfYear == n.DayOfYear))
                    yield break;
            }

            var dialog = FacebookSuggestDialog.Show();
            // Hands control to the dialog's close wait, then reports true so the stage is marked
            // shown.
            yield return (ChoreReturn<bool>)ChoreReturn.Control(dialog.WaitForClose());

            yield return ChoreReturn.Return(true);
        }

        IEnumerator<ChoreReturn<bool>> EvaluationChore(Sequence s)
        {
            if (IsMainStageCleared && !Model.BasicStorage.IsEvaluated)
            {
                // Only these stage numbers or an earlier reservation trigger the prompt.
                if (SyncResources.StageNumber == 101 ||
                    SyncResources.StageNumber == 201 ||
                    SyncResources.StageNumber == 301 ||
                    Model.BasicStorage.IsEvalutionReserved)
                {
                    // Another popup in this stage already showed, so the prompt is reserved and
                    // saved for a later run, where the reservation alone passes the stage check.
                    if (IsPopupShownSequence(s))
                    {
                        Model.BasicStorage.IsEvalutionReserved = true;
                        StorageModule.Save<Model.BasicStorage>();
                        yield return ChoreReturn.Return(false);
                    }
                    // The reservation is cleared and saved before showing, so one prompt consumes
                    // it.
                    Model.BasicStorage.IsEvalutionReserved = false;
                    StorageModule.Save<Model.BasicStorage>();

                    // The reason names the previous stage; for stage 201 it becomes
                    // "StageCleared_200".
                    string reason = string.Format("StageCleared_{0}", SyncResources.StageNumber - 1);
                    yield return (ChoreReturn<bool>)ChoreReturn.Control(ShowEvaluationDialog(reason));
                    yield return ChoreReturn.Return(true);
                    yield break;
                }
            }
        }

        public static IEnumerator ShowEvaluationDialog(string reason)
        {
            // Splits users by parity of the user id for an A/B test: an even id such as 8 gets
            // type A, an odd id such as 7 gets type B.
            bool isTypeA = SyncResources.UserId % 2 == 0;
            var dialog = EvaluationDialog.Show(isTypeA, DialogOptions.AutoClose);
            yield return dialog.WaitForClose();

            // Logged after the dialog closes so the confirm result is known.
            SendEvaluationLog(reason, isTypeA, dialog.IsConfirmed);

            // A confirm opens the store review page for Android or iOS; other platforms open
            // nothing.
            if (dialog.IsConfirmed)
            {
                if (UnityPlatform.IsAndroid)
                {
                    Application.OpenURL("market://details?id=com.example.runwaystory");
                }
                else if (UnityPlatform.IsIOS)
                {
                    Application.OpenURL("itms-apps://apps.apple.com/app/idYOUR_APP_STORE_ID?action=write-review");
                }
            }
        }

        public static void SendEvaluationLog(string reason, bool isTypeA, bool isConfirmed)
        {
            // An empty reason or an earlier evaluation skips the log, so a user is reported at
            // most once.
            if (StringExtMethod.IsNullOrEmpty(reason) || Model.BasicStorage.IsEvaluated)
                return;

            var module = Melvezo.GameSystem.FindModule<SyncReportModule>();
            if (module == null)
                return;

            // IsEvaluated is only set when the report module exists, and it is saved before the
            // report is sent.
            Model.BasicStorage.IsEvaluated = true;
            StorageModule.Save<Model.BasicStorage>();

            module.ReportReviewAskEvent(isTypeA ? Common.ABTestType.A : Common.ABTestType.B, reason, isConfirmed ? Common.ReviewAskResult.Yes : Common.ReviewAskResult.No);
        }

        IEnumerator<ChoreReturn<bool>> BuyHeartAtTownStart()
        {
            // Runs only when a town buy was requested and not even one heart is available.
            if (Heart.BuyAtTown)
            {
                if (!Heart.CanUse(1))
                {
                    Action funcOnSuccess = () => {
                        SoundModule.PlaySound("AddLife");
                    };
                    // Runs the heart buy flow and plays the sound from its success callback; true
                    // is returned once the flow ends.
                    yield return (ChoreReturn<bool>)ChoreReturn.Control(Heart.Buy(funcOnSuccess));
                    yield return ChoreReturn.Return(true);
                    yield break;
                }
            }
        }

        IEnumerator<ChoreReturn<bool>> BuyBatteryPackAtTownStart()
        {
            // Same flow as for hearts, keyed on the battery pack flag and availability of one
            // pack.
            if (BatteryPack.BuyAtTown)
            {
                if (!BatteryPack.CanUse(1))
                {
                    Action funcOnSuccess = () =>
                    {
                        SoundModule.PlaySound("AddLife");
                    };
                    yield return (ChoreReturn<bool>)ChoreReturn.Control(BatteryPack.Buy(funcOnSuccess));
                    yield return ChoreReturn.Return(true);
                    yield break;
                }
            }
        }

        #endregion
    }
}
