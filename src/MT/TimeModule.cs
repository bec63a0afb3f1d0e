/*
 * Keeps a clock anchored to an external time. The base comes from a successful login reply, or
 * from the device's UTC clock when batch mode starts. Device uptime elapsed since that moment is
 * added on each read, so changing the device clock does not shift the result. The static Now and
 * UtcNow fall back to the device clock when no module is registered, and the properties do the
 * same, with an error log, before initialization.
 */
using Melvezo;
using System;

namespace MT
{
    public class TimeModule : Module
    {
        public class Initialized : MessageBase { }

        public bool IsInitialized { get; private set; }

        public DateTime ClockTime
        {
            get
            {
                if (IsInitialized)
                    return baseTime.ToLocalTime().ToClockTime() + GetTimeSpan();
                else
                {
                    UnityEngine.Debug.LogError("TimeModule not initialized!!!");
                    return DateTime.Now.ToClockTime();
                }
            }
        }

        public DateTime UniversalTime
        {
            get
            {
                if (IsInitialized)
                    return baseTime + GetTimeSpan();
                else
                {
                    UnityEngine.Debug.LogError("TimeModule not initialized!!!");
                    return DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Each anchor sets baseTime and baseUptime together, and elapsed time is measured as the
        /// uptime difference from this point.
        /// </summary>
        private DateTime baseTime;
        private ulong baseUptime;

        public override void OnUnregistering()
        {
            // Clearing the flag makes the next anchor after re-registration dispatch Initialized
            // again.
            IsInitialized = false;
        }

        [ReplyHandler] private void Handler(Protocol.LoginReq req)
        {
            if (req.Success == false)
                return;//failure

            // Every successful login re-anchors the clock, but Initialized is dispatched only the
            // first time.
            baseTime = req.ServerTime;
            baseUptime = DeviceUptime.GetSystemUptime();

            if(IsInitialized == false)
            {
                IsInitialized = true;
                new Initialized().Dispatch();
            }
        }

        [Handler] private void Handler(Scouter.BatchModeStarted msg)
        {
            baseTime = DateTime.UtcNow;
            baseUptime = DeviceUptime.GetSystemUptime();

            if(IsInitialized == false)
            {
                IsInitialized = true;
                new Initialized().Dispatch();
            }
        }

        public static DateTime Now()
        {
            var module = GameSystem.FindModule<TimeModule>();
            if (module != null)
                return module.ClockTime;
            return DateTime.Now.ToClockTime();
        }
        public static DateTime UtcNow()
        {
            var module = GameSystem.FindModule<TimeModule>();
            if (module != null)
                return module.UniversalTime;
            return DateTime.UtcNow;
        }

        private TimeSpan GetTimeSpan()
        {
            // The uptime difference is multiplied by 10,000 ticks of 100 ns, so each uptime unit
            // counts as one millisecond. A difference of 5000 gives 5 seconds.
            return new TimeSpan((long)(DeviceUptime.GetSystemUptime() - baseUptime) * 10000);
        }
    }
}
