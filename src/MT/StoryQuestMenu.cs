/*
 * Runs the town's story quest button: it shows a new-quest mark, a percentage label and one of two
 * progress gauges, and slides vertically in and out. Setup and UpdateCall both refresh the gauge
 * through UpdateVisual. UpdateVisual reads progress from the open story dialog module when one is
 * found, and otherwise from the injected StoryQuest. A click finishes the quest-menu tutorial step
 * when that step is current, then opens the story dialog. SetNewMarkStatusCall decides whether the
 * new mark shows.
 */
using Melvezo;
using Melvezo.Core;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class StoryQuestMenu : MenuEntity
    {
        #region Scene/Prefab References
        /// <summary>[UIRoot/TownMenuCanvas/StoryQuest]</summary>
        [SceneObject("UIRoot/TownMenuCanvas/StoryQuest")]
        public override RectTransform RectTr { get; protected set; }
        /// <summary>[UIRoot/TownMenuCanvas/StoryQuest]</summary>
        [SceneObject("UIRoot/TownMenuCanvas/StoryQuest")]
        public override Button Button { get; protected set; }
        /// <summary>[UIRoot/TownMenuCanvas/StoryQuest/NewMark]</summary>
        [SceneObject("UIRoot/TownMenuCanvas/StoryQuest/NewMark")]
        GameObject newMark;
        /// <summary>[UIRoot/TownMenuCanvas/StoryQuest/ProgressBar/Gauge_0]</summary>
        [SceneObject("UIRoot/TownMenuCanvas/StoryQuest/ProgressBar/Gauge_0")]
        Image progressGaugeNormal;
        /// <summary>[UIRoot/TownMenuCanvas/StoryQuest/ProgressBar/Gauge_1]</summary>
        [SceneObject("UIRoot/TownMenuCanvas/StoryQuest/ProgressBar/Gauge_1")]
        Image progressGaugeFull;
        /// <summary>[UIRoot/TownMenuCanvas/StoryQuest/ProgressBar/Text]</summary>
        [SceneObject("UIRoot/TownMenuCanvas/StoryQuest/ProgressBar/Text")]
        Text progressText;
        #endregion

        #region Injected Modules
        [Injection]
        StoryQuest storyQuest;
        #endregion

        #region Menu Implementations
        public override MenuType MenuType { get { return MenuType.StoryQuest; } }
        #endregion

        #region Messages
        public class SetNewMarkStatusCall : MessageBase
        {
            public bool IsActive;
        }

        public class UpdateCall : MessageBase { }
        #endregion

        protected override bool OnSetup()
        {
            // Setup can only switch the mark on. If no first quest is waiting, the mark keeps
            // whatever state the scene gave it.
            if (storyQuest.HasEpisodeFirstQuest())
            {
                newMark.SetActive(true);
            }

            UpdateVisual();

            return base.OnSetup();
        }

        [Handler(ObjectName = "TownMenuCanvas/StoryQuest", Scheme = ChoreScheme.Single)]
        private System.Collections.IEnumerator Handler(InputAssistant.Clicked msg)
        {
            if (IsVisible == false)
                yield break;

            SoundModule.PlaySound("ButtonClick");
            SelectedMsg.Dispatch();

            // Only the two quest-menu focus tutorial kinds are finished here. Any other current
            // tutorial kind is left running.
            TownTutorial.Kind kind = TownTutorial.GetCurrentKind();
            if (kind == TownTutorial.Kind.QuestMenuFocusStartForced || kind == TownTutorial.Kind.QuestMenuFocusStart)
            {
                new TownTutorial.FinishCall { Kind = kind }.Dispatch();
            }

            TownStoryDialogV2.ShowDialog();
        }

        [Handler]
        private void Handler(SetNewMarkStatusCall call)
        {
            // While an episode first quest exists the mark stays on, even if the call asks for
            // false.
            newMark.SetActive(storyQuest.HasEpisodeFirstQuest() || call.IsActive);
        }

        [Handler]
        private void Handler(UpdateCall call)
        {
            UpdateVisual();
        }

        #region ShowHideAnimation
        protected override void Show()
        {
            // Instant placement at the shown y of 20. Hide uses -140, the same values the
            // animations move between.
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(20);
        }

        protected override void Hide()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(-140);
        }

        protected override System.Collections.IEnumerator ShowAnimation()
        {
            // Starts from the hidden y every time and keeps the current x. LerpUnclamped lets the
            // eased curve pass 20 before it settles.
            var from = RectTr.anchoredPosition.OverrideY(-140);
            var to = RectTr.anchoredPosition.OverrideY(20);

            var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                var t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            // Sets the exact end position, because the loop may stop before t reaches 1.
            RectTr.anchoredPosition = to;
        }

        protected override System.Collections.IEnumerator HideAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideY(20);
            var to = RectTr.anchoredPosition.OverrideY(-140);

            // Linear, 0.15 seconds: at rate 0.5 the y is -60.
            var tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                var t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }
        #endregion

        #region Un-Handler Functions
        void UpdateVisual()
        {
            // 진행중인 스토리 퀘스트 % 체크.
            var module = GameSystem.FindModule<TownStoryDialogV2>();
            // The live dialog module's status takes precedence when that module exists. Otherwise
            // the value comes from the episode progress.
            var progress = module != null ? module.ProgressStatus : storyQuest.GetEpisodeProgress();

            progressText.SetText($"{progress}%");

            // Exactly 100 switches to the full gauge. For example, 45 shows "45%" on the normal
            // gauge filled to 0.45.
            if (progress == 100)
            {
                progressGaugeFull.transform.SetActive(true);
                progressGaugeNormal.transform.SetActive(false);
                progressGaugeFull.fillAmount = 1;
            }
            else
            {
                progressGaugeNormal.transform.SetActive(true);
                progressGaugeFull.transform.SetActive(false);
                // Dividing by 100f keeps the fraction, so 45 becomes 0.45 rather than 0.
                progressGaugeNormal.fillAmount = progress / 100f;
            }
        }
        #endregion
    }
}
