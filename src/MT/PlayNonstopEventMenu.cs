/*
 * A town menu button that stays visible only while NonstopEventModule reports the event playable,
 * shows the next level number, and starts the stage when clicked. It is placed by setting its
 * anchored y to 20 when shown and -140 when hidden, either at once or through a timed slide. An
 * UpdateValueCall message refreshes the level text.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Play button of the nonstop (photo studio) event region: shows the next level and starts
    /// it through NonstopEventModule.
    /// </summary>
    public class PlayNonstopEventMenu : MenuEntity
    {
        public class UpdateValueCall : MessageBase { }

        public override MenuType MenuType { get { return MenuType.PlayNonstopEvent; } }

        [SceneObject("UIRoot/TownMenuCanvas/PlayNonstopEvent")]
        public override RectTransform RectTr { get; protected set; }

        [SceneObject("UIRoot/TownMenuCanvas/PlayNonstopEvent")]
        public override Button Button { get; protected set; }

        [SceneObject("UIRoot/TownMenuCanvas/PlayNonstopEvent/Text")]
        Text levelText;

        [Injection] NonstopEventModule module;
        [Injection] NonstopEventDataManager dataManager;

        protected override bool OnSetup()
        {
            CheckVisibleCondition = value => value && module.IsEventPlayable();
            // The text is set once here, and later changes need an UpdateValueCall.
            UpdateValue();
            return base.OnSetup();
        }

        [Handler("TownMenuCanvas/PlayNonstopEvent", ChoreScheme.Single)]
        IEnumerator Handler(InputAssistant.Clicked msg)
        {
            // Clicks while the button is hidden are ignored.
            if (!IsVisible)
                yield break;

            SoundModule.PlaySound("ButtonClick");
            // SelectedMsg goes out before the stage starts, and the handler then waits for
            // PlayStage to finish.
            SelectedMsg.Dispatch();
            yield return module.PlayStage();
        }

        [Handler]
        void Handler(UpdateValueCall msg)
        {
            UpdateValue();
        }

        protected override void Show()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(20);
        }

        protected override void Hide()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(-140);
        }

        protected override IEnumerator ShowAnimation()
        {
            // BackOut overshoots past 20 and settles back, and LerpUnclamped in Slide lets the
            // position follow that overshoot.
            yield return Slide(-140, 20, 0.3f, Easing.BackOut);
        }

        protected override IEnumerator HideAnimation()
        {
            yield return Slide(20, -140, 0.15f, Easing.Linear);
        }

        IEnumerator Slide(float fromY, float toY, float duration, System.Func<float, float> easing)
        {
            var from = RectTr.anchoredPosition.OverrideY(fromY);
            var to = RectTr.anchoredPosition.OverrideY(toY);
            var tracker = TimeTracker.Create(duration, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                // Only y moves, and x keeps the value it had when the slide began.
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, easing(tracker.IntervalRate01));
                yield return WaitFor.Update();
            }
            // The last frame may stop short of the end, so the end position is set exactly here.
            RectTr.anchoredPosition = to;
        }

        void UpdateValue()
        {
            // Level is shown plus one, so level 0 reads "1". When the event is not playable, the
            // old text stays.
            if (module.IsEventPlayable())
                levelText.SetText((dataManager.CurrentProgress.Level + 1).ToString());
        }
    }
}
