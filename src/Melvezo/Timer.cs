using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// A stopwatch on the engine's real-time clock, started on creation.
    /// </summary>
    public class Timer
    {
        private readonly float start = Time.realtimeSinceStartup;

        /// <summary>
        /// Seconds since the timer was made.
        /// </summary>
        public float Elapsed
        {
            get { return Time.realtimeSinceStartup - start; }
        }
    }
}
