/*
 * Places the mailbox button on the town menu canvas and opens MailBoxDialog on a click, but only
 * when the button is visible and the dialog was injected. It rests at y = 20 when shown and y =
 * -140 when hidden. Showing slides it up in 0.3 s with a back-out ease, and hiding slides it down
 * in 0.15 s linearly, both through Slide.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Bottom menu button that opens the mailbox; it slides up from y = -140 to y = 20.
    /// </summary>
    public class MailBoxMenu : MenuEntity
    {
        [SceneObject("UIRoot/TownMenuCanvas/MailBox")]
        public override RectTransform RectTr { get; protected set; }

        [SceneObject("UIRoot/TownMenuCanvas/MailBox")]
        public override Button Button { get; protected set; }

        [PostInjection]
        private MailBoxDialog mailBoxDialog;

        public override MenuType MenuType => MenuType.MailBox;

        [Handler("TownMenuCanvas/MailBox")]
        private void Handler(InputAssistant.Clicked msg)
        {
            if (!IsVisible || mailBoxDialog == null)
                return;
            SoundModule.PlaySound("ButtonClick");
            // The Selected message goes out before the dialog opens.
            SelectedMsg.Dispatch();
            mailBoxDialog.Open();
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
                // LerpUnclamped lets the back-out ease overshoot past 20 before settling, which a
                // clamped lerp would cut off.
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, easing(tracker.IntervalRate01));
                yield return WaitFor.Update();
            }
            // The loop exits without drawing the final rate, so the end position is set here.
            RectTr.anchoredPosition = to;
        }
    }
}
