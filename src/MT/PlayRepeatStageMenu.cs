using System.Collections;
using Melvezo;
using MT.Model;
using MT.Protocol;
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

        [Handler("TownMenuCanvas/PlayRepeatStage", ChoreScheme.Single)]
        private IEnumerator Handler(InputAssistant.Clicked msg)
        {
            if (!IsVisible)
                yield break;
            SoundModule.PlaySound("ButtonClick");
            SelectedMsg.Dispatch();
            yield return PlayCurrentStage();
        }

        [Handler(Scheme = ChoreScheme.Single)]
        private IEnumerator Handler(PlayCurrentStageCall msg)
        {
            yield return PlayCurrentStage();
        }

        /// <summary>
        /// The current stage is the repeat counter mapped onto stages 1 to 100. A group not known
        /// yet is asked of the server: it comes only with a sync, and the clear that passes the
        /// last main stage brings none.
        /// </summary>
        private IEnumerator PlayCurrentStage()
        {
            if (BasicStorage.RepeatStageGroup == null)
                yield return WaitFor.Reply(new SyncReqV3());
            if (BasicStorage.RepeatStageGroup == null)
            {
                new RunwayLevelPopupFinished().Dispatch();
                yield break;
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
