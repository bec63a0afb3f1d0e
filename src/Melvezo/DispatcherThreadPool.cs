/*
 * Runs actions on the .NET thread pool and counts those not yet finished. Each run logs any
 * exception, then always lowers the count and pulses under the same lock. Cleanup waits on that
 * lock and wakes as soon as the last action ends or its time runs out.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Debug = UnityEngine.Debug;

namespace Melvezo
{
    /// <summary>
    /// Runs ChoreScheme.Thread handlers on worker threads. Cleanup waits a while for the ones
    /// still running.
    /// </summary>
    public class DispatcherThreadPool
    {
        private readonly object sync = new object();
        private int running;

        public void Initialize()
        {
        }

        public void Run(Action action)
        {
            lock (sync)
            {
                // Counted before queueing, so Cleanup also waits for work that has not started
                // yet.
                running++;
            }
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // The exception is logged and not rethrown, so the worker thread goes on and
                    // the count still drops.
                    Debug.LogException(e);
                }
                finally
                {
                    lock (sync)
                    {
                        running--;
                        Monitor.PulseAll(sync);
                    }
                }
            });
        }

        public void Cleanup(int waitMilliseconds)
        {
            var watch = Stopwatch.StartNew();
            lock (sync)
            {
                while (running > 0)
                {
                    // Time left from the whole budget: 1000 ms with 700 spent waits at most 300
                    // more, then gives up.
                    int left = waitMilliseconds - (int)watch.ElapsedMilliseconds;
                    if (left <= 0)
                    {
                        break;
                    }
                    Monitor.Wait(sync, left);
                }
            }
        }
    }
}
