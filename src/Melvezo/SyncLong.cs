using System.Threading;

namespace Melvezo
{
    /// <summary>
    /// A long read and changed atomically from any thread.
    /// </summary>
    public class SyncLong
    {
        long value;

        public SyncLong(long value)
        {
            this.value = value;
        }

        public void Set(long value)
        {
            Interlocked.Exchange(ref this.value, value);
        }

        /// <summary>
        /// Adds one and returns the new value.
        /// </summary>
        public long Increase()
        {
            return Interlocked.Increment(ref value);
        }
    }
}
