/*
 * Counts down to the end of an event handed over by SetEventInfoCall. Each frame Update takes the
 * event's UtcEnd minus TimeModule.UtcNow, clamps it at zero and rewrites the text only when the
 * whole-second count changes. With no event given, the countdown shows zero. Show and hide use the
 * same vertical slide as the other status entries.
 */
using System;
using System.Collections;
using Melvezo;
using MT.Common;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Status-bar countdown to the end of the event it was given (the nonstop event).
    /// </summary>
    public class EventTimeStatus : StatusEntity
    {
        public class SetEventInfoCall : MessageBase
        {
            public EventInfoRowV2 EventInfo;
        }

        [SceneObject("UIRoot/PlayerStatusCanvas/EventTimeStatus")]
        public override RectTransform RectTr { get; protected set; }

        [SceneObject("UIRoot/PlayerStatusCanvas/EventTimeStatus")]
        public override Button Button { get; protected set; }

        [SceneObject("UIRoot/PlayerStatusCanvas/EventTimeStatus/TimeText")]
        Text timeText;

        [SceneObject("UIRoot/PlayerStatusCanvas/EventTimeStatus/Image")]
        RectTransform imageTr;

        EventInfoRowV2 eventInfo;
        /// <summary>
        /// -1 never matches a real count, which is zero or more, so the first Update always writes
        /// the text.
        /// </summary>
        int shownSeconds = -1;

        public override StatusType StatusType => StatusType.EventTime;

        [Handler]
        void Handler(SetEventInfoCall msg)
        {
            eventInfo = msg.EventInfo;
            // Resetting the shown count forces a redraw on the next frame even if the new event
            // happens to leave the same whole seconds.
            shownSeconds = -1;
        }

        public override void Update()
        {
            base.Update();

            // With no event, or once the end has passed, the time left is zero and the text reads
            // 00:00:00.
            var left = eventInfo == null ? TimeSpan.Zero : eventInfo.UtcEnd - TimeModule.UtcNow();
            if (left < TimeSpan.Zero)
                left = TimeSpan.Zero;

            // The text changes once a second.
            var seconds = (int)left.TotalSeconds;
            // Truncation to whole seconds means 0.9 s left already counts as 0.
            if (seconds == shownSeconds)
                return;

            shownSeconds = seconds;
            // More than a day drops the seconds: 1 day 2 h 5 min 9 s reads "1d 02:05", while 2 h 5
            // min 9 s reads "02:05:09". The day form is still rewritten every second though it
            // only changes each minute.
            timeText.SetText(left.Days > 0
                ? $"{left.Days}d {left.Hours:00}:{left.Minutes:00}"
                : $"{left.Hours:00}:{left.Minutes:00}:{left.Seconds:00}");
        }

        public override RectTransform GetIconTransform()
        {
            return imageTr;
        }

        protected override IEnumerator ShowAnimation()
        {
            Vector2 from = RectTr.anchoredPosition.OverrideY(70);
            Vector2 to = RectTr.anchoredPosition.OverrideY(-20);

            var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, Easing.BackOut(tracker.IntervalRate01));
                yield return WaitFor.Update();
            }
            RectTr.anchoredPosition = to;
        }

        protected override IEnumerator HideAnimation()
        {
            Vector2 from = RectTr.anchoredPosition.OverrideY(-20);
            Vector2 to = RectTr.anchoredPosition.OverrideY(70);

            var tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, Easing.Linear(tracker.IntervalRate01));
                yield return WaitFor.Update();
            }
            RectTr.anchoredPosition = to;
        }
    }
}
