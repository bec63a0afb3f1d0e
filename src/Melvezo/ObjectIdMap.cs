/*
 * Gives objects sequential long ids under a lock and returns the same id for the same key on later
 * calls. Ids start at 1, so the code treats 0 from the lookup as an unknown object.
 */
using System.Collections.Generic;

namespace Melvezo
{
    public class ObjectIdMap
    {
        private long idSeq = 0;
        private object lockObj = new object();
        private Dictionary<object, long> objectToId = new Dictionary<object, long>();

        //============================================================
        //  인터페이스
        //============================================================
        public ObjectIdMap()
        {
        }

        public int Count
        {
            get
            {
                lock (lockObj)
                    return objectToId.Count;
            }
        }

        public long Register(object obj)
        {
            lock (lockObj)
            {
                var id = objectToId.GetOrDefault(obj);
                if (id == 0)
                {
                    id = ++idSeq;
                    objectToId.Add(obj, id);
                }
                return id;
            }
        }

        /// <summary>
        /// Removing an object does not rewind idSeq, so if the object is registered again it gets a
        /// new, higher id.
        /// </summary>
        public void Unregister(object obj)
        {
            lock (lockObj)
                objectToId.Remove(obj);
        }

        public long InquireId(object obj)
        {
            // Asking for an id registers the object as a side effect.
            return this.Register(obj);
        }

        public string InquireStringId(object obj)
        {
            var id = this.InquireId(obj);
            return string.Format("#{0}", id);
        }

        public void Clear()
        {
            lock (lockObj)
            {
                // Resetting the sequence means ids issued after Clear start again at 1.
                idSeq = 0;
                objectToId.Clear();
            }
        }
    }
}
