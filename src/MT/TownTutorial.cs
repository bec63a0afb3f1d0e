/*
 * Runs the town tutorial as a one-step-at-a-time state machine over Kind. On registration it picks
 * a starting step from the stage number, story day and area, star count and already-cleared steps.
 * It then advances through Next when a matching FinishCall arrives, a cutscene finishes, the popup
 * sequence ends, a delay elapses or the town panel is tapped. Each advance ends the current step
 * (funnel events, focus teardown, cleared record, End message) and begins the next with a Begin
 * message and per-step menu and status calls. Focus steps wait for a menu to show, then spawn an
 * arrow and optional text box and open a focus circle before enabling that menu.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using DG.Tweening;
using MT;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Holds the step in progress in CurrentKind. Other code reads it through the static helpers
    /// and reports completion with FinishCall, while Begin and End announce each step's start and
    /// finish.
    /// </summary>
    public class TownTutorial : Module
    {
        /// <summary>
        /// The declaration order does not drive the sequence; GetNextTutorial's switch decides
        /// successors. Each member's ToString name is the key passed to Tutorial.AddCleared and
        /// Tutorial.IsCleared, so renaming a member changes which cleared records match it.
        /// </summary>
        public enum Kind
        {
            /// <summary>
            /// No step is active: IsRunning reports false, and DispatchTutorial treats reaching it
            /// as the end of a run and restores menus.
            /// </summary>
            None,

            /// <summary>
            /// Cutscene steps; FirstCutscene leads to FirstCutsceneEnd, which starts the first
            /// stage directly.
            /// </summary>
            FirstCutscene,
            FirstCutsceneEnd,
            SecondCutscene,

            /// <summary>
            /// In the forced chains, each Ready step hides all menus but one and advances, and each
            /// Start step focuses that menu and enables only it.
            /// </summary>
            QuestMenuFocusReadyForced,
            QuestMenuFocusStartForced,
            QuestSelectForced,
            SelectClothes,
            SelectClothesConfirm,
            SelectClothesExit,
            WardrobeMenuFocusReadyForced,
            WardrobeMenuFocusStartForced,
            SelectWardrobe,
            SelectWardrobeConfirm,
            QuestMenuFocusReady,
            QuestMenuFocusStart,
            StagePlayButtonFocusReadyForced,
            StagePlayButtonFocusStartForced,
            HideStagePrepareDialogExit,
            CharacterSelect,

            /// <summary>
            /// Later steps: CoinShopStart is reserved after the popup sequence, and the ticket
            /// chain begins at stage 6.
            /// </summary>
            CoinShopStart,
            CoinShopEnter,
            TicketMenuFocusReady,
            TicketMenuFocusStart,
            ReceiveTicket,
            DragChapter,
        }

        /// <summary>
        /// Set by CheckTutorial at registration and afterwards only by Next, which ends the old
        /// step before replacing it.
        /// </summary>
        public Kind CurrentKind { get; protected set; }

        /// <summary>
        /// Copied from SyncResources.StageNumber at registration and read only by CheckTutorial, so
        /// a later stage change has no effect until the module registers again.
        /// </summary>
        int currentStage = 1;

        /// <summary>
        /// Turns menu anchor world positions into viewport coordinates for the focus circle.
        /// </summary>
        [SceneObject("UIRoot/Camera")]
        Camera cameraUI;

        /// <summary>
        /// Anchors whose world positions place the arrow and the focus circle for each menu.
        /// </summary>
        [SceneObject("UIRoot/TownMenuCanvas/PlayStage/Center")]
        Transform playStageCenter;
        [SceneObject("UIRoot/TownMenuCanvas/StoryQuest/Center")]
        Transform storyQuestCenter;
        [SceneObject("UIRoot/TownMenuCanvas/Wardrobe/Center")]
        Transform wardrobeCenter;
        [SceneObject("UIRoot/TownMenuCanvas/TicketMachine/Center")]
        Transform ticketMachineCenter;

        /// <summary>
        /// Arrows and text boxes spawned by focus steps; cleaned up when a focus step ends and when
        /// the module unregisters.
        /// </summary>
        List<GameObject> tutorialObjects = new List<GameObject>();

        /// <summary>
        /// Its sorting order plus one is given to the tutorial text box so the box draws above the
        /// transition overlay.
        /// </summary>
        [SceneObject("UIRoot/TransitionCanvas")]
        Canvas transitionCanvas;
        /// <summary>
        /// Disabled once the focus circle is open so input can reach the highlighted menu;
        /// EndTutorial enables it again.
        /// </summary>
        [SceneObject("UIRoot/TransitionCanvas")]
        GraphicRaycaster transitionRaycaster;

        /// <summary>
        /// Activated again when the forced quest focus step ends.
        /// </summary>
        [SceneObject("UIRoot/CustomDialogCanvas")]
        RectTransform customDialogCanvasRt;
        [SceneObject("UIRoot/CustomDialogCanvas/Background")]
        RectTransform customDialogCanvasBg;

        /// <summary>
        /// Keeps the state-change handler idle until OnRegistered has chosen the starting step.
        /// </summary>
        bool isRegistered = false;
        /// <summary>
        /// Chore behind the current menu focus; the pointer-down handler advances only once it is
        /// null or done.
        /// </summary>
        [Managed]
        Chore playTutorialChore = null;
        /// <summary>
        /// Pending delayed Next; while it is executing, further delayed calls are dropped.
        /// </summary>
        [Managed]
        Chore nextChore = null;

        /// <summary>
        /// Disables every town menu, then chooses the starting step. The step is not dispatched
        /// here; the StateChanged handler dispatches it once the app reaches the Town state.
        /// </summary>
        public override void OnRegistered()
        {
            new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.None }.Dispatch();

            LoadCurrentStage();
            CheckTutorial();

            isRegistered = true;
        }

        /// <summary>
        /// Releases any arrow or text box left by an unfinished focus step before the base
        /// teardown.
        /// </summary>
        public override void OnUnregistering()
        {
            Smart.Cleanup(ref tutorialObjects);

            base.OnUnregistering();
        }

        /// <summary>
        /// On each arrival in the Town state, drops any reserved step and replays the current
        /// step's setup without advancing, so menus and overlays match the step again.
        /// </summary>
        [Melvezo.Handler]
        void Handler(AppStateModule.StateChanged msg)
        {
            if (!isRegistered)
                return;

            if (msg.State != AppStateModule.State.Town)
                return;

            // A reservation left from before would otherwise override the successor on the next
            // advance.
            tutorialReserved = Kind.None;

            DispatchTutorial();
        }

        /// <summary>
        /// Only a finish for the current kind advances, so a late or duplicate FinishCall for an
        /// earlier step is ignored.
        /// </summary>
        [Melvezo.Handler]
        void Handler(FinishCall msg)
        {
            if (msg.Kind == CurrentKind)
            {
                Next();
            }
        }

        /// <summary>
        /// Cutscene results are ignored while tutorial options are off; otherwise CutscenePlayed
        /// decides whether to advance or to show a story dialog.
        /// </summary>
        [Melvezo.Handler]
        IEnumerator Handler(StoryQuest.PlayCutsceneCompleted msg)
        {
            if (!TutorialOptions.IsTutorialOn)
                yield break;

            yield return CutscenePlayed(msg.CutsceneId, true);
        }

        [Melvezo.Handler]
        IEnumerator Handler(StoryQuest.PlayCutsceneFailed msg)
        {
            if (!TutorialOptions.IsTutorialOn)
                yield break;

            yield return CutscenePlayed(msg.CutsceneId, false);
        }

        /// <summary>
        /// Any pointer down on the town panel ends the non-forced quest focus step, but only once
        /// playTutorialChore is null or done.
        /// </summary>
        [Melvezo.Handler("TownCanvas/TownPanel")]
        void Handler_PointerDown(InputAssistant.PointerDown msg)
        {
            if (playTutorialChore == null || playTutorialChore.IsDone)
            {
                if (CurrentKind == Kind.QuestMenuFocusStart)
                {
                    Next();
                }
            }
        }

        /// <summary>
        /// Reserves CoinShopStart when it is due and advances. With nothing reserved, Next falls
        /// back to the current step's successor and does nothing when that equals the current step,
        /// e.g. None stays None.
        /// </summary>
        [Melvezo.Handler]
        void Handler(TownPopupSequenceModule.Finished msg)
        {
            tutorialReserved = CheckAfterPopupTutorial();
            Next();
        }

        /////
        /////

        public static TownTutorial GetModule()
        {
            // The helpers below treat a null result as no tutorial.
            return GameSystem.FindModule<TownTutorial>();
        }

        public static Kind GetCurrentKind()
        {
            var module = GetModule();
            if (module != null)
                return module.CurrentKind;
            return Kind.None;
        }

        /// <summary>
        /// GetNextTutorial also consumes a reserved kind, so calling this can change what the next
        /// advance picks.
        /// </summary>
        public static Kind GetNextKind()
        {
            var module = GetModule();
            if (module != null)
                return module.GetNextTutorial();
            return Kind.None;
        }

        public static bool IsRunning()
        {
            if (GetCurrentKind() == Kind.None)
                return false;

            return true;
        }

        public static bool IsFirstCutscene()
        {
            return GetCurrentKind() == Kind.FirstCutscene;
        }

        /// <summary>
        /// True only for the wardrobe and stage-play forced focus steps; the forced quest and
        /// selection steps do not count.
        /// </summary>
        public static bool IsForcedTutorial()
        {
            var module = GetModule();
            if (module != null)
            {
                return module.CurrentKind == Kind.WardrobeMenuFocusReadyForced
                    || module.CurrentKind == Kind.WardrobeMenuFocusStartForced
                    || module.CurrentKind == Kind.StagePlayButtonFocusReadyForced
                    || module.CurrentKind == Kind.StagePlayButtonFocusStartForced;
            }

            return false;
        }

        void LoadCurrentStage()
        {
            currentStage = SyncResources.StageNumber;
        }

        /// <summary>
        /// Dispatched by DispatchTutorial at the start of every step, None included.
        /// </summary>
        public class Begin : MessageBase
        {
            public Kind Kind;
        }

        /// <summary>
        /// Dispatched by EndTutorial after the step is recorded as cleared.
        /// </summary>
        public class End : MessageBase
        {
            public Kind Kind;
        }

        /// <summary>
        /// Sent by other code to report a step done; it advances only when its Kind equals
        /// CurrentKind.
        /// </summary>
        public class FinishCall : MessageBase
        {
            public Kind Kind;
        }

        /// <summary>
        /// Most recently ended step; DispatchTutorial reads it to decide which menus to restore
        /// when a run reaches None.
        /// </summary>
        Kind lastTutorial = Kind.None;
        /// <summary>
        /// One-shot override for the next step; GetNextTutorial returns and clears it before
        /// consulting the successor table.
        /// </summary>
        Kind tutorialReserved = Kind.None;
        /// <summary>
        /// Reused message instances; Kind is overwritten before each dispatch.
        /// </summary>
        Begin beginMsg = new Begin();
        End endMsg = new End();

        /// <summary>
        /// Reserves the given kind, then advances to it at once.
        /// </summary>
        void Play(Kind kind)
        {
            tutorialReserved = kind;
            Next();
        }

        /// <summary>
        /// Ends and records the current step, remembers it in lastTutorial and dispatches the new
        /// one. For example, from SelectWardrobe it ends SelectWardrobe and begins
        /// SelectWardrobeConfirm. Dispatching can call Next again, so one call may pass through
        /// several steps.
        /// </summary>
        void Next()
        {
            Kind next = GetNextTutorial();
            // The reserved kind has already been consumed here, even when the result matches the
            // current step and nothing advances.
            if (CurrentKind == next)
                return;

            // EndTutorial reads CurrentKind, so it must run before the assignment below.
            EndTutorial();
            Debug.LogFormat("TUTORIAL END : {0}", CurrentKind);
            lastTutorial = CurrentKind;

            CurrentKind = next;

            DispatchTutorial();
        }

        /// <summary>
        /// Schedules Next after delay seconds; a call made while a delayed advance is running is
        /// ignored rather than restarting the timer.
        /// </summary>
        void Next(float delay)
        {
            if (nextChore != null && nextChore.IsExecuting)
                return;

            Smart.Cleanup(ref nextChore);
            nextChore = Chore.Execute<float>(NextChore, delay);
        }

        IEnumerator NextChore(float delay)
        {
            yield return WaitFor.Seconds(delay);
            Next();
        }

        /// <summary>
        /// Picks the starting step. Stages 2 to 4 on day 1, area 1 split on whether Star is
        /// positive; stages 6 and 12 start their chains only if not yet cleared. Example: stage 2,
        /// Star 0, SelectWardrobeConfirm not cleared gives WardrobeMenuFocusReadyForced; once it is
        /// cleared, StagePlayButtonFocusReadyForced.
        /// </summary>
        void CheckTutorial()
        {
            if (!TutorialOptions.IsTutorialOn)
            {
                CurrentKind = Kind.None;
                return;
            }

            // Stage 1 starts the first cutscene only with day 1, area 1 and no completed day
            // quests; any other stage 1 state falls through to None.
            if (currentStage == 1
                && StoryStorage.CurrentDayNumber == 1
                && StoryStorage.CurrentAreaNumber == 1
                && StoryStorage.CompletedDayQuests.Count == 0)
            {
                CurrentKind = Kind.FirstCutscene;
            }
            else if (currentStage == 2
                && StoryStorage.CurrentDayNumber == 1
                && StoryStorage.CurrentAreaNumber == 1)
            {
                if (0 < SyncResources.Star)
                {
                    CurrentKind = Kind.SecondCutscene;
                }
                else if (!Tutorial.IsCleared(Kind.SelectWardrobeConfirm.ToString()))
                {
                    CurrentKind = Kind.WardrobeMenuFocusReadyForced;
                }
                else
                {
                    CurrentKind = Kind.StagePlayButtonFocusReadyForced;
                }
            }
            else if (currentStage == 3
                 && StoryStorage.CurrentDayNumber == 1
                 && StoryStorage.CurrentAreaNumber == 1)
            {
                if (0 < SyncResources.Star)
                {
                    CurrentKind = Kind.QuestMenuFocusReadyForced;
                }
                else
                {
                    CurrentKind = Kind.StagePlayButtonFocusReadyForced;
                }
            }
            else if (currentStage == 4
                && StoryStorage.CurrentDayNumber == 1
                && StoryStorage.CurrentAreaNumber == 1)
            {
                if (0 < SyncResources.Star)
                {
                    CurrentKind = Kind.QuestMenuFocusReadyForced;
                }
                else
                {
                    CurrentKind = Kind.StagePlayButtonFocusReadyForced;
                }
            }
            else if (currentStage == 6 && !Tutorial.IsCleared(Kind.TicketMenuFocusReady.ToString()))
            {
                CurrentKind = Kind.TicketMenuFocusReady;
            }
            else if (currentStage == 12 && !Tutorial.IsCleared(Kind.QuestMenuFocusReady.ToString()))
            {
                CurrentKind = Kind.QuestMenuFocusReady;
            }
            else
            {
                CurrentKind = Kind.None;
            }
        }

        /// <summary>
        /// Returns CoinShopStart only when level 12 is cleared, level 20 is not, and the coin shop
        /// step has not been cleared; otherwise None.
        /// </summary>
        Kind CheckAfterPopupTutorial()
        {
            if (!TutorialOptions.IsTutorialOn)
                return Kind.None;

            if (Level.IsCleared(12) && !Level.IsCleared(20))
            {
                if (!Tutorial.IsCleared(Kind.CoinShopStart.ToString()))
                {
                    return Kind.CoinShopStart;
                }
            }

            return Kind.None;
        }

        /// <summary>
        /// Precedence: options off gives None, then a reserved kind, then the successor of
        /// CurrentKind. Kinds without a case, such as FirstCutsceneEnd, CharacterSelect,
        /// QuestMenuFocusStart, CoinShopEnter or ReceiveTicket, end the run by returning None.
        /// </summary>
        Kind GetNextTutorial()
        {
            if (!TutorialOptions.IsTutorialOn)
                return Kind.None;

            if (tutorialReserved != Kind.None)
            {
                Kind reserved = tutorialReserved;
                tutorialReserved = Kind.None;
                return reserved;
            }

            switch (CurrentKind)
            {
                case Kind.FirstCutscene:
                    return Kind.FirstCutsceneEnd;
                // After the second cutscene, a positive Star count leads to the forced quest chain
                // and zero leads to the wardrobe chain.
                case Kind.SecondCutscene: 
                    if (0 < SyncResources.Star)
                    {
                        return Kind.QuestMenuFocusReadyForced;
                    }
                    else
                    {
                        return Kind.WardrobeMenuFocusReadyForced;
                    }

                case Kind.QuestMenuFocusReadyForced: 
                    return Kind.QuestMenuFocusStartForced;
                case Kind.QuestMenuFocusStartForced:
                    return Kind.QuestSelectForced;
                case Kind.QuestSelectForced: 
                    return Kind.SelectClothes;
                case Kind.SelectClothes: 
                    return Kind.SelectClothesConfirm;
                case Kind.SelectClothesConfirm: 
                    return Kind.SelectClothesExit;
                case Kind.SelectClothesExit: 
                    // Level 3 reached skips the wardrobe chain and goes straight to the stage play
                    // button.
                    return Level.IsReached(3) ? Kind.StagePlayButtonFocusReadyForced : Kind.WardrobeMenuFocusReadyForced;

                case Kind.WardrobeMenuFocusReadyForced:
                    return Kind.WardrobeMenuFocusStartForced;
                case Kind.WardrobeMenuFocusStartForced: 
                    return Kind.SelectWardrobe;
                case Kind.SelectWardrobe: 
                    return Kind.SelectWardrobeConfirm;
                case Kind.SelectWardrobeConfirm: 
                    return Kind.StagePlayButtonFocusReadyForced;

                case Kind.StagePlayButtonFocusReadyForced:
                    return Kind.StagePlayButtonFocusStartForced;
                case Kind.StagePlayButtonFocusStartForced:
                    // Level 4 reached continues to CharacterSelect; otherwise the run moves to
                    // HideStagePrepareDialogExit.
                    return Level.IsReached(4) ? Kind.CharacterSelect : Kind.HideStagePrepareDialogExit;

                case Kind.QuestMenuFocusReady:
                    return Kind.QuestMenuFocusStart;

                case Kind.CoinShopStart:
                    return Kind.CoinShopEnter;

                case Kind.TicketMenuFocusReady:
                    return Kind.TicketMenuFocusStart;
                case Kind.TicketMenuFocusStart:
                    return Kind.ReceiveTicket;
            }

            return Kind.None;
        }

        /// <summary>
        /// Announces CurrentKind with Begin, restores menus when it is None, then applies the
        /// step's own setup through PlayTutorial.
        /// </summary>
        void DispatchTutorial()
        {
            if (!TutorialOptions.IsTutorialOn)
                return;

            Debug.LogFormat("TUTORIAL BEGIN : {0}", CurrentKind);

            beginMsg.Kind = CurrentKind;
            beginMsg.Dispatch();

            // A None step here means the run has just ended.
            if (beginMsg.Kind == Kind.None)
            {   
                // Ending after the stage play focus or HideStagePrepareDialogExit leaves the menus
                // as they are.
                if (lastTutorial != Kind.StagePlayButtonFocusStartForced && lastTutorial != Kind.HideStagePrepareDialogExit)
                {
                    // 기본 메뉴에서 튜토리얼 끝나는 경우
                    new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = MenuType.All, ChangeEnable = true }.Dispatch();

                    // When the run ends after ReceiveTicket, the player status calls are skipped.
                    if (lastTutorial != Kind.ReceiveTicket)
                    {
                        new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.Default }.Dispatch();
                        new PlayerStatus.SetEnableCall { Enable = true }.Dispatch();
                    }
                }
            }

            // beginMsg.Kind 처리 후에 CurrentKind 별 처리!!!
            PlayTutorial(CurrentKind);
        }

        /// <summary>
        /// Per-step setup. Ready steps hide menus (all but one, except QuestMenuFocusReady which
        /// keeps all), hide the player status, disable menus and advance at once or after one
        /// second. Start steps run a focus chore whose callback enables the focused menu. Kinds
        /// without a branch get no setup.
        /// </summary>
        void PlayTutorial(Kind kind)
        {
            if (!TutorialOptions.IsTutorialOn)
                return;

            if (kind == Kind.FirstCutscene || kind == Kind.SecondCutscene)
            {
                // If the named cutscene was already seen, the second cutscene step is skipped:
                // menus are disabled and Next picks the chain by Star. Otherwise menus and status
                // are hidden instantly.
                if (kind == Kind.SecondCutscene
                  && StoryStorage.SeenCutscenes.Find(x => x == "tc_st01e01s01") != null)
                {
                    new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.None }.Dispatch();
                    Next();
                }
                else
                {
                    new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = MenuType.None, IsInstant = true, ChangeEnable = true }.Dispatch();
                    new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.None, IsInstant = true }.Dispatch();
                }
            }
            else if (kind == Kind.FirstCutsceneEnd)
            {
                // Starts the first stage directly, with its prepare dialog skipped.
                var playInfo = StagePlayInfo.CreateWithId("Stage0001");
                new AppStateModule.StartStageCall() { PlayInfo = playInfo, SkipPrepareDialog = true }.Dispatch();
            }
            else if (kind == Kind.QuestMenuFocusReadyForced || kind == Kind.QuestMenuFocusReady)
            {
                new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = kind == Kind.QuestMenuFocusReadyForced ? MenuType.StoryQuest : MenuType.All }.Dispatch();
                new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.None }.Dispatch();
                new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.None }.Dispatch();

                // Advances after one second to the matching Start step; another delayed call
                // during that second is dropped.
                Next(1f);

            }
            else if (kind == Kind.QuestMenuFocusStartForced || kind == Kind.QuestMenuFocusStart)
            {
                // The callback runs after the focus circle opens. It enables only the story quest
                // menu in the forced variant and every menu in the non-forced one.
                playTutorialChore = Chore.Execute(FocusBottomMenuChore(MenuType.StoryQuest, storyQuestCenter,
                I18N.GetText("tutorial_townEnterTodo"), () =>
                {
                    if (kind == Kind.QuestMenuFocusStartForced) // Focus 시작 후, 같은 메뉴로 강제, 임의 조정
                    {
                        new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.None, ForcedEnableStatus = MenuType.StoryQuest }.Dispatch();
                    }
                    else if (kind == Kind.QuestMenuFocusStart)
                    {
                        new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.All }.Dispatch();
                    }
                }));
            }
            else if (kind == Kind.SelectClothesConfirm)
            {
                new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = MenuType.All }.Dispatch();
            }
            else if (kind == Kind.WardrobeMenuFocusReadyForced)
            {
                new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = MenuType.Wardrobe }.Dispatch();
                new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.None }.Dispatch();
                new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.None }.Dispatch();

                // Advances at once to WardrobeMenuFocusStartForced; that step's dispatch finishes
                // inside this nested call.
                Next();
            }
            else if (kind == Kind.WardrobeMenuFocusStartForced)
            {
                // Uses a radius factor of 0.4, with the text box raised 50 units.
                playTutorialChore = Chore.Execute(FocusBottomMenuChore(MenuType.Wardrobe, wardrobeCenter,
                I18N.GetText("tutorial_townEnterCollection3"), () =>
                {
                    new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.None, ForcedEnableStatus = MenuType.Wardrobe }.Dispatch();
                }, 0.4f, new Vector2(0, 50)));
            }
            else if (kind == Kind.SelectWardrobe)
            {
                // Shows all menus half a second later.
                new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = MenuType.All, ForcedVisibleStatus = MenuType.None }.DelayedDispatch(0.5f);
            }
            else if(kind == Kind.StagePlayButtonFocusReadyForced)
            {
                new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = MenuType.PlayStage }.Dispatch();
                new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.None }.Dispatch();
                new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.None }.Dispatch();

                Next();
            }
            else if (kind == Kind.StagePlayButtonFocusStartForced)
            {
                // Uses a wider radius factor (0.6) and the default text position.
                playTutorialChore = Chore.Execute(FocusBottomMenuChore(MenuType.PlayStage, playStageCenter, I18N.GetText("tutorial_townEnterStage"), () =>
                {
                    new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.None, ForcedEnableStatus = MenuType.PlayStage }.Dispatch();
                }, 0.6f));
            }
            else if (kind == Kind.CharacterSelect)
            {
                // CharacterSelect only brings the player status back.
                new PlayerStatus.SetVisibleCall
                {
                    VisibleStatus = StatusType.Default,
                }.Dispatch();
            }
            else if (kind == Kind.TicketMenuFocusReady)
            {
                // Forces the Default menu set visible, with menus disabled until the ticket focus
                // enables the ticket machine.
                new TownMenu.SetVisibleCall { Tag = ToString(), ForcedVisibleStatus = MenuType.Default }.Dispatch();
                new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.Default }.Dispatch();
                new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.None }.Dispatch();

                Next(1f);
            }
            else if (kind == Kind.TicketMenuFocusStart)
            {
                // Focuses the left-side ticket machine with the arrow placed to its right and no
                // text box.
                playTutorialChore = Chore.Execute(FocusLeftMenuChore(MenuType.TicketMachine, ticketMachineCenter,
                    null, () =>
                    {
                        new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.None, ForcedEnableStatus = MenuType.TicketMachine }.Dispatch();
                    }, 0.4f, new Vector2(0, 50)));
            }
        }

        /// <summary>
        /// Closes CurrentKind and is called by Next before CurrentKind changes. It sends funnel
        /// events for some steps, tears down focus overlays, records the step as cleared under its
        /// enum name and dispatches End.
        /// </summary>
        void EndTutorial()
        {
            if (CurrentKind == Kind.QuestSelectForced)
            {
                Funnel.Send("TodoList_01-01_Start");
            }

            if (CurrentKind == Kind.SelectClothesConfirm)
            {
                Funnel.Send("Tutorial_Select_Cloth");
            }

            // Focus steps own the arrow, text box, focus chore and disabled raycaster; all are
            // released here and the transition overlay is stopped.
            if (CurrentKind == Kind.QuestMenuFocusStartForced
                || CurrentKind == Kind.StagePlayButtonFocusStartForced
                || CurrentKind == Kind.QuestMenuFocusStart
                || CurrentKind == Kind.WardrobeMenuFocusStartForced
                || CurrentKind == Kind.TicketMenuFocusStart)
            {
                Smart.Cleanup(ref tutorialObjects);
                Smart.Cleanup(ref playTutorialChore);

                transitionRaycaster.enabled = true;

                TransitionModule.Stop();

                if (CurrentKind == Kind.QuestMenuFocusStartForced)
                {
                    Funnel.Send("Tutorial_Select_TodoList");

                    customDialogCanvasRt.SetActive(true);
                    customDialogCanvasBg.SetActive(true);
                }

                // Forced focus steps hide all menus as they end, so the next step starts with none
                // visible.
                if (CurrentKind == Kind.QuestMenuFocusStartForced
                    || CurrentKind == Kind.WardrobeMenuFocusStartForced
                    || CurrentKind == Kind.StagePlayButtonFocusStartForced)
                {
                    new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = MenuType.None }.Dispatch();
                }
            }

            if (CurrentKind == Kind.SelectWardrobe)
            {
                Funnel.Send("Tutorial_Collection_Complete");
            }

            Tutorial.AddCleared(CurrentKind.ToString());

            endMsg.Kind = CurrentKind;
            endMsg.Dispatch();
        }

        /// <summary>
        /// Acts on a finished cutscene by id; a null or unlisted id does nothing.
        /// </summary>
        IEnumerator CutscenePlayed(string cutsceneId, bool success)
        {
            if(cutsceneId != null)
            {
                switch (cutsceneId)
                {
                    case "tc_st01e01s00":
                    case "tc_st01e01s01":
                        // Only the cutscene steps end with their cutscene; the clothes cutscene also plays as the
                        // first quest's unlock on a later step (a first arrival at stage 3), which waits for its tap.
                        if (success && (CurrentKind == Kind.FirstCutscene || CurrentKind == Kind.SecondCutscene))
                            Next();
                        break;
                        
                    case "tc_st01e01s05":
                    case "tc_st01e01s06":
                    case "tc_st01e01s07":
                    case "tc_st01e01s08":
                    case "tc_st01e01s09":
                    case "tc_comicE01S02":
                    case "tc_comicE01S03":
                        // For these cutscenes, on success, the popup sequence is held while
                        // TownStoryDialogV2 opens with 0, with half a game second before and
                        // after.
                        if (success)
                        {
                            new TownPopupSequenceModule.ForceWaitBegin().Dispatch();

                            yield return WaitFor.GameSeconds(0.5f);

                            TownStoryDialogV2.ShowDialog(0);
                            yield return WaitFor.GameSeconds(0.5f);

                            new TownPopupSequenceModule.ForceWaitEnd().Dispatch();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the focus circle over 0.3 seconds at pos, in the -1 to 1 range, with the given
        /// radius. Afterwards it disables the transition raycaster and runs funcOnEnd, which
        /// enables the focused menu.
        /// </summary>
        IEnumerator TutorialFocus(Vector2 pos, float radius, System.Action funcOnEnd)
        {
            TransitionModule.TutorialFocus(TransitionDirection.Out, 0.3f, pos, 0.85f, radius, Vector2.one);
            yield return WaitFor.Seconds(0.3f);
            transitionRaycaster.enabled = false;

            funcOnEnd.Invoke();
        }

        /// <summary>
        /// Bottom menus get the arrow 0.45 units above the anchor, rotated -90 degrees.
        /// </summary>
        IEnumerator FocusBottomMenuChore(MenuType menuType, Transform tr, string text, System.Action funcOnEnd, float radiusFactor = 0.5f, Vector2 textAnchoredPosition = default(Vector2))
        {
            yield return FocusMenuChore(menuType, tr, new Vector2(0, 0.45f), -90f, text, funcOnEnd, radiusFactor, textAnchoredPosition);
        }

        /// <summary>
        /// Left menus get the arrow 0.45 units to the right of the anchor, rotated 180 degrees.
        /// </summary>
        IEnumerator FocusLeftMenuChore(MenuType menuType, Transform tr, string text, System.Action funcOnEnd, float radiusFactor = 0.5f, Vector2 textAnchoredPosition = default(Vector2))

        {
            yield return FocusMenuChore(menuType, tr, new Vector2(0.45f, 0f), 180, text, funcOnEnd, radiusFactor, textAnchoredPosition);
        }

        /// <summary>
        /// Polls every frame until TownMenu reports the menu as shown and then waits 0.2 seconds
        /// more. It then places the arrow, starts the focus circle and, when text is given, the
        /// text box.
        /// </summary>
        IEnumerator FocusMenuChore(MenuType menuType, Transform tr, Vector2 arrowPos, float arrowAngle, string text, System.Action funcOnEnd, float radiusFactor, Vector2 textAnchoredPosition)
        {
            TownMenu townMenu = GameSystem.FindModule<TownMenu>();

            while (townMenu.GetMenuState(menuType) != MenuEntity.State.Show)
                yield return WaitFor.Update();

            yield return WaitFor.Seconds(0.2f);

            Vector3 center = tr.position;

            var tutorialArrow = PrefabPool.Spawn("UI/TutorialArrow", "UIRoot/TransitionCanvas", "Arrow", false);
            tutorialArrow.SetActive(true);

            tutorialArrow.transform.position = new Vector3(center.x + arrowPos.x, center.y + arrowPos.y);
            tutorialArrow.transform.localRotation = Quaternion.identity;
            tutorialArrow.transform.Rotate(Vector3.forward, arrowAngle);
            // Tracked so EndTutorial or unregistering can remove it.
            tutorialObjects.Add(tutorialArrow);

            // Viewport coordinates run from 0 to 1 and the focus takes -1 to 1, so v*2-1 maps a
            // center at (0.5, 0.1) to (0, -0.8). The radius is the distance between (0.5, 0.5, 0)
            // and the viewport point of radiusFactor world units along x.
            Vector3 view = cameraUI.WorldToViewportPoint(center);
            Vector3 r = cameraUI.WorldToViewportPoint(Vector3.right * radiusFactor);

            // This overwrites playTutorialChore, which held the chore running this method, with
            // the focus chore. The pointer-down check and EndTutorial then act on the focus chore.
            playTutorialChore = Chore.Execute<Vector2, float, System.Action>(TutorialFocus, new Vector2(view.x * 2 - 1, view.y * 2 - 1), Vector3.Distance(new Vector3(0.5f, 0.5f), r), funcOnEnd);

            // A null or empty text, as in the ticket focus, skips the text box.
            if (!text.IsNullOrEmpty())
            {
                var textGo = PrefabPool.Spawn("UI/TutorialTextBox", "UIRoot/TransitionCanvas", "TutorialTextBox", false);
                var altText = textGo.GetComponent<TutorialTextBox>();
                altText.SetText(text, 1f);
                altText.SetRect(900, 200);
                altText.SetTouchEnable(false);
                altText.SetCharacterSortingOrder(transitionCanvas.sortingOrder + 1);
                textGo.transform.RectTransform().anchoredPosition = textAnchoredPosition;
                textGo.SetActive(true);
                altText.SetCursorBlink(false);
                altText.PlayTween();
                tutorialObjects.Add(textGo);
            }
        }
    }
}
