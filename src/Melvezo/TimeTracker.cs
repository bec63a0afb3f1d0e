using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Tracks an interval that starts after an optional delay, on the frame clock or the wall clock.
    /// </summary>
    public class TimeTracker
    {
        private ClockType clock;
        private double start;
        private float delay;
        private float interval;

        public static TimeTracker Create(float interval, ClockType clock = ClockType.UnityFrameTime)
        {
            return Create(0f, interval, clock);
        }

        public static TimeTracker Create(float delay, float interval, ClockType clock = ClockType.UnityFrameTime)
        {
            var tracker = new TimeTracker { clock = clock, delay = delay, interval = interval };
            tracker.start = tracker.Now();
            return tracker;
        }

        /// <summary>
        /// Seconds since the interval began (negative while the delay runs).
        /// </summary>
        public float ElapsedTime
        {
            get { return (float)(Now() - start) - delay; }
        }

        public bool IsIntervalOver
        {
            get { return ElapsedTime >= interval; }
        }

        /// <summary>
        /// Progress through the interval, 0 to 1.
        /// </summary>
        public float IntervalRate01
        {
            get { return interval <= 0f ? 1f : Mathf.Clamp01(ElapsedTime / interval); }
        }

        public float InverseIntervalRate01
        {
            get { return 1f - IntervalRate01; }
        }

        /// <summary>
        /// True once each time the interval passes; the next period starts then.
        /// </summary>
        public bool IsPeriodOver
        {
            get
            {
                if (!IsIntervalOver)
                    return false;
                start = Now();
                delay = 0f;
                return true;
            }
        }

        public void Reset(float newInterval)
        {
            interval = newInterval;
            delay = 0f;
            start = Now();
        }

        private double Now()
        {
            return clock == ClockType.DateTime ? System.DateTime.UtcNow.Ticks / 1e7 : Time.time;
        }
    }
}
