/*
 * Tracks running Cords by id, under a lock on the dictionary. Register refuses a duplicate id.
 * Unregister removes a Cord and wakes any thread waiting in Cleanup. Cleanup stops or aborts a
 * snapshot of the running Cords, waits until the dictionary is empty or its time is up, and clears
 * the dictionary either way.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Melvezo
{
    /// <summary>
    /// The running Cords by id. A Cord registers when it runs and unregisters when its loop ends;
    /// Cleanup stops (or aborts) those left and waits a while for them to end.
    /// </summary>
    public class CordPack
    {
        private readonly Dictionary<int, Cord> cords = new Dictionary<int, Cord>();

        public void Initialize()
        {
        }

        public void Cleanup(int waitMilliseconds, bool abort)
        {
            List<Cord> left;
            lock (cords)
            {
                // A copy is taken so that Stop or Abort can run outside the lock while Cords
                // unregister themselves.
                left = new List<Cord>(cords.Values);
            }
            foreach (var cord in left)
            {
                if (!cord.IsRunning)
                {
                    continue;
                }
                if (abort)
                {
                    cord.Abort();
                }
                else
                {
                    cord.Stop();
                }
            }

            var watch = Stopwatch.StartNew();
            lock (cords)
            {
                while (cords.Count > 0)
                {
                    // Time left from the whole budget: 500 ms with 320 already spent waits at most
                    // 180 more.
                    int wait = waitMilliseconds - (int)watch.ElapsedMilliseconds;
                    if (wait <= 0)
                    {
                        break;
                    }
                    // Releases the lock while waiting, so Unregister can enter and pulse.
                    Monitor.Wait(cords, wait);
                }
                // Cleared even if some Cords never unregistered in time.
                cords.Clear();
            }
        }

        public bool Register(Cord cord)
        {
            lock (cords)
            {
                // A duplicate id is logged and refused, and the Cord already registered stays.
                if (cords.ContainsKey(cord.Id))
                {
                    UnityEngine.Debug.LogError("CordPack.Register(): Already registered: " + cord.Id);
                    return false;
                }
                cords.Add(cord.Id, cord);
                return true;
            }
        }

        public void Unregister(Cord cord)
        {
            lock (cords)
            {
                cords.Remove(cord.Id);
                Monitor.PulseAll(cords);
            }
        }

        public bool TryGet(int id, out Cord cord)
        {
            lock (cords)
            {
                return cords.TryGetValue(id, out cord);
            }
        }
    }
}
