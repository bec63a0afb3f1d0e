using System.Collections;
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Bottom menu button for the repeat (runway) stages, shown while a repeat group is open; it
    /// opens the group's current stage. RunwayLevelPopupFinished tells the popup sequence when
    /// there was nothing to open.
    /// </summary>
    public class PlayRepeatStageMenu : MenuEntity
    {
        public class PlayCurrentStageCall : MessageBase { }
        public class RunwayLevelPopupFinished : MessageBase { }

        [SceneObject("UIRoot/TownMenuCanvas/PlayRepeatStage")]
        public override RectTransform RectTr { get; protected set; }

        [SceneObject("UIRoot/TownMenuCanvas/PlayRepeatStage")]
        public override Button Button { get; protected set; }

        public override MenuType MenuType => MenuType.PlayRepeatStage;

        protected override bool OnSetup()
        {
            CheckVisibleCondition = value => value && BasicStorage.RepeatStageGroup != null;
            return base.OnSetup();
        }

        protected override void OnCleanup()
        {
            CheckVisibleCondition = null;
            base.OnCleanup();
        }

        [Handler("TownMenuCanvas/PlayRepeatStage")]
        private void Handler(InputAssistant.Clicked msg)
        {
            if (!IsVisible)
                return;
            SoundModule.PlaySound("ButtonClick");
            SelectedMsg.Dispatch();
            PlayCurrentStage();
        }

        [Handler]
        private void Handler(PlayCurrentStageCall msg)
        {
            PlayCurrentStage();
        }

        /// <summary>
        /// The current stage is the repeat counter mapped onto stages 1 to 100.
        /// </summary>
        private void PlayCurrentStage()
        {
            if (BasicStorage.RepeatStageGroup == null)
            {
                new RunwayLevelPopupFinished().Dispatch();
                return;
            }
            new StageSelectionCanvasController.OpenStageCall
            {
                StageNumber = (Mathf.Max(BasicStorage.RepeatStageCurrent, 1) - 1) % 100 + 1,
                Group = BasicStorage.RepeatStageGroup,
            }.Dispatch();
        }

        protected override void Show() => RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(20f);
        protected override void Hide() => RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(-140f);
        protected override IEnumerator ShowAnimation() => Slide(-140f, 20f, 0.3f, Easing.BackOut);
        protected override IEnumerator HideAnimation() => Slide(20f, -140f, 0.15f, Easing.Linear);

        private IEnumerator Slide(float fromY, float toY, float duration, System.Func<float, float> easing)
        {
            var from = RectTr.anchoredPosition.OverrideY(fromY);
            var to = RectTr.anchoredPosition.OverrideY(toY);
            var tracker = TimeTracker.Create(duration, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, easing(tracker.IntervalRate01));
                yield return WaitFor.Update();
            }
            RectTr.anchoredPosition = to;
        }
    }
}
