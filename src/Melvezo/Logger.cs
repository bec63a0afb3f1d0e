/*
 * Fans log entries out to a list of outputs guarded by a lock. Log builds the entry, takes a
 * snapshot of the outputs under the lock and calls them outside it. This lets outputs be added or
 * removed during logging, and a slow output never holds the lock. RemoveOutput and Cleanup
 * likewise call each output's Cleanup outside the lock.
 */
using System;
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// Hands each entry to every output whose OutputLevel it reaches. Log may be called from any
    /// thread.
    /// </summary>
    public class Logger
    {
        public interface IOutput
        {
            LogLevel OutputLevel { get; set; }
            ILogFormatter Formatter { get; set; }
            void Log(LogEntry entry);
            void Cleanup();
        }

        readonly object lockObj = new object();
        List<IOutput> outputs = new List<IOutput>();

        public void Log(LogSource source, LogKind kind, object context, string message, string stacktrace)
        {
            var entry = new LogEntry
            {
                Time = DateTime.Now,
                Source = source,
                Kind = kind,
                Level = kind == LogKind.Info ? LogLevel.Info : kind == LogKind.Warning ? LogLevel.Warning : LogLevel.Error,
                Context = context,
                Message = message,
                Stacktrace = stacktrace,
            };

            IOutput[] targets;
            lock (lockObj)
            {
                targets = outputs.ToArray();
            }
            foreach (var output in targets)
            {
                // An output receives the entry when its OutputLevel is at or below the entry's
                // Level.
                if (output.OutputLevel <= entry.Level) output.Log(entry);
            }
        }

        public void AddOutput<T>(T output) where T : IOutput
        {
            lock (lockObj)
            {
                // Adding the same output twice keeps only one copy.
                if (!outputs.Contains(output)) outputs.Add(output);
            }
        }

        public void RemoveOutput(IOutput output)
        {
            lock (lockObj)
            {
                // An output that is not in the list is left alone, and its Cleanup is not called.
                if (!outputs.Remove(output)) return;
            }
            output.Cleanup();
        }

        public T FindOutput<T>() where T : class, IOutput
        {
            lock (lockObj)
            {
                foreach (var output in outputs)
                {
                    // Returns the first output of type T in insertion order, or null if there is
                    // none.
                    if (output is T found) return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes every output, closing each.
        /// </summary>
        public void Cleanup()
        {
            IOutput[] targets;
            lock (lockObj)
            {
                targets = outputs.ToArray();
                // The list is emptied under the lock, so outputs added after this point survive;
                // the removed outputs are cleaned up outside it.
                outputs.Clear();
            }
            foreach (var output in targets) output.Cleanup();
        }
    }
}
