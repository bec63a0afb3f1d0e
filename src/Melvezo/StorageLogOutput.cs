/*
 * A logger output that writes nowhere and keeps the most recent log entries in a bounded queue
 * guarded by a lock. Register adds one instance to GameSystem.Logger unless one is already there.
 * Each Log call appends to Entries, and readers walk Entries by index from oldest to newest.
 */
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// Keeps the latest entries in memory, so an output added later can replay them.
    /// </summary>
    public class StorageLogOutput : Logger.IOutput
    {
        /// <summary>
        /// The last Capacity entries, oldest first.
        /// </summary>
        public class Storage
        {
            public const int Capacity = 1000;

            readonly object lockObj = new object();
            Queue<LogEntry> lines = new Queue<LogEntry>();

            public int Count
            {
                get { lock (lockObj) return lines.Count; }
            }

            /// <summary>
            /// The walk starts at the oldest entry, so the cost grows with index. An index below 0,
            /// or at or above Count, never matches and throws ArgumentOutOfRangeException.
            /// </summary>
            public LogEntry GetLine(int index)
            {
                lock (lockObj)
                {
                    foreach (var line in lines)
                    {
                        if (index-- == 0) return line;
                    }
                }
                throw new System.ArgumentOutOfRangeException(nameof(index));
            }

            public void Add(LogEntry entry)
            {
                lock (lockObj)
                {
                    // At Capacity the oldest entry is dropped first, so Count never exceeds 1000.
                    if (lines.Count == Capacity) lines.Dequeue();
                    lines.Enqueue(entry);
                }
            }
        }

        public LogLevel OutputLevel { get; set; }
        public ILogFormatter Formatter { get; set; }
        public Storage Entries = new Storage();

        public static void Register()
        {
            if (GameSystem.Logger.FindOutput<StorageLogOutput>() != null) return;
            GameSystem.Logger.AddOutput(new StorageLogOutput());
        }

        public void Log(LogEntry entry)
        {
            Entries.Add(entry);
        }

        public void Cleanup()
        {
        }
    }
}
