using System.Diagnostics;

namespace Melvezo
{
    /// <summary>
    /// Clocks that any thread may read: real time since start from a stopwatch, and the frame clock.
    /// </summary>
    public static class TimeEx
    {
        private static readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public static float RealtimeSinceStartup
        {
            get { return (float)stopwatch.Elapsed.TotalSeconds; }
        }

        public static float Time
        {
            get { return UnityEngine.Time.time; }
        }
    }
}
