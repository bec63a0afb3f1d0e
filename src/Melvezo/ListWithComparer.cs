/*
 * A List<T> whose search and remove methods compare items with a supplied IEqualityComparer
 * instead of the element type's own equality. The methods hide rather than override the base ones,
 * so they apply only when called through a ListWithComparer reference; calls through List<T> or
 * IList<T> use default equality. The IndexOf and LastIndexOf overloads funnel into their
 * three-argument forms, and Remove uses IndexOf.
 */
using System.Collections.Generic;

namespace Melvezo
{
    public class ListWithComparer<T> : List<T>
    {
        public IEqualityComparer<T> Comparer;

        public ListWithComparer(IEqualityComparer<T> comparer)
        {
            Comparer = comparer;
        }

        public ListWithComparer(int capacity, IEqualityComparer<T> comparer) : base(capacity)
        {
            Comparer = comparer;
        }

        public ListWithComparer(IEnumerable<T> enumerable, IEqualityComparer<T> comparer) : base(enumerable)
        {
            Comparer = comparer;
        }

        public new bool Contains(T item)
        {
            for (var i = 0; i < Count; i++)
            {
                if (Comparer.Equals(this[i], item))
                    return true;
            }

            return false;
        }

        public new int IndexOf(T item)
        {
            return IndexOf(item, 0, Count);
        }

        public new int IndexOf(T item, int index)
        {
            return IndexOf(item, index, Count - index);
        }

        public new int IndexOf(T item, int index, int count)
        {
            if (index > Count)
                throw new System.ArgumentOutOfRangeException();

            // Rejects a window running past the end: with Count 5, index 3 and count 3, 3 > 5 - 3,
            // so it throws.
            if(count < 0 || index > Count - count)
                throw new System.ArgumentOutOfRangeException();

            int num = index + count;
            for (int i = index; i < num; i++)
            {
                if (Comparer.Equals(this[i], item))
                    return i;
            }

            return -1;
        }

        public new int LastIndexOf(T item)
        {
            return LastIndexOf(item, Count - 1, Count);
        }

        public new int LastIndexOf(T item, int index)
        {
            return LastIndexOf(item, index, index + 1);
        }

        public new int LastIndexOf(T item, int index, int count)
        {
            if (Count != 0 && index < 0)
                throw new System.ArgumentOutOfRangeException();

            if (Count != 0 && count < 0)
                throw new System.ArgumentOutOfRangeException();

            // An empty list returns -1 before the checks below, so LastIndexOf(item) on an empty
            // list, which passes index -1, does not throw.
            if (Count == 0)
                return -1;

            if (index >= Count)
                throw new System.ArgumentOutOfRangeException();

            if (count > index + 1)
                throw new System.ArgumentOutOfRangeException();

            // The scan runs backward from index over count items: index 4 and count 2 check 4,
            // then 3.
            int num = index - count + 1;
            for (int i = index; i >= num; i--)
            {
                if (Comparer.Equals(this[i], item))
                    return i;
            }

            return -1;
        }

        public new bool Remove(T item)
        {
            var index = IndexOf(item);
            if (index >= 0)
            {
                // Only the first match is removed.
                RemoveAt(index);
                return true;
            }

            return false;
        }
    }
}
