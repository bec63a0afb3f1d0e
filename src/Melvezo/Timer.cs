using System.Diagnostics;

namespace Melvezo
{
    /// <summary>
    /// A stopwatch started on creation.
    /// </summary>
    public class Timer
    {
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        /// <summary>
        /// Seconds since the timer was made.
        /// </summary>
        public float Elapsed
        {
            get { return (float)stopwatch.Elapsed.TotalSeconds; }
        }
    }
}
