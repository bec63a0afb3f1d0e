using System.Collections;
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// Read-only view over the List passed in. It holds that same instance, not a copy, so changes
    /// made through the original show up here.
    /// </summary>
    public class ReadOnlyList<T> : IReadOnlyList<T>
    {
        private List<T> list;

        public ReadOnlyList(List<T> list_)
        {
            list = list_;
        }

        public int Count
        {
            get { return list.Count; }
        }

        public T this[int index]
        {
            get { return list[index]; }
        }

        public bool Contains(T item)
        {
            return list.Contains(item);
        }

        /// <summary>
        /// Struct enumerator so foreach over this view avoids boxing.
        /// </summary>
        public List<T>.Enumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
