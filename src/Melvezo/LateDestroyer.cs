/*
 * Defers destruction of Unity objects: Register queues an object once, and the next Update
 * destroys the game objects of everything queued.
 */
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// Objects registered during a frame are destroyed by the next Update.
    /// </summary>
    public class LateDestroyer
    {
        private List<ILateDestroyed> queued = new List<ILateDestroyed>();
        private List<ILateDestroyed> destroying = new List<ILateDestroyed>();

        public void Initialize()
        {
            queued.Clear();
        }

        public void Cleanup()
        {
            queued.Clear();
        }

        public void Register(ILateDestroyed obj)
        {
            // Duplicates are ignored, so each object is destroyed only once per Update.
            if (!queued.Contains(obj))
            {
                queued.Add(obj);
            }
        }

        public void Update()
        {
            // The lists are swapped before destroying, so objects registered while the loop runs
            // land in the other list and wait for the next Update.
            var list = queued;
            queued = destroying;
            destroying = list;
            foreach (var obj in list)
            {
                // Unity's null check also treats an already destroyed object as null, so such
                // objects are skipped.
                if (obj.gameObject != null)
                {
                    UnityEngine.Object.Destroy(obj.gameObject);
                }
            }
            list.Clear();
        }
    }
}
