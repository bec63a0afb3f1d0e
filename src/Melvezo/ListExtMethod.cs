using System;
using System.Collections.Generic;
using System.Text;

namespace Melvezo
{
    public static class ListExtMethod
    {
        /// <summary>
        /// The last item, or default when the list is empty.
        /// </summary>
        public static T LastElement<T>(this List<T> self)
        {
            return self.Count > 0 ? self[self.Count - 1] : default(T);
        }

        /// <summary>
        /// The item at index, or default when the index is out of range.
        /// </summary>
        public static T GetOrDefault<T>(this List<T> self, int index)
        {
            return index >= 0 && index < self.Count ? self[index] : default(T);
        }

        /// <summary>
        /// Takes the last item out and returns it.
        /// </summary>
        public static T RemoveLast<T>(this List<T> self)
        {
            int last = self.Count - 1;
            T item = self[last];
            self.RemoveAt(last);
            return item;
        }

        /// <summary>
        /// Removes the item at index by moving the last item into its place; order is not kept.
        /// </summary>
        public static void SwitchingRemove<T>(this List<T> self, int index)
        {
            int last = self.Count - 1;
            self[index] = self[last];
            self.RemoveAt(last);
        }

        /// <summary>
        /// Inserts at pos, or appends when pos is -1.
        /// </summary>
        public static void InsertOrAdd<T>(this List<T> self, int pos, T item)
        {
            if (pos < 0)
                self.Add(item);
            else
                self.Insert(pos, item);
        }

        /// <summary>
        /// True when the item was added.
        /// </summary>
        public static bool AddIfNotExist<T>(this List<T> self, T item)
        {
            if (self.Contains(item))
                return false;
            self.Add(item);
            return true;
        }

        /// <summary>
        /// Removes the first item that matches; false when none does.
        /// </summary>
        public static bool Remove<T>(this List<T> self, Predicate<T> match)
        {
            var index = self.FindIndex(match);
            if (index < 0)
                return false;
            self.RemoveAt(index);
            return true;
        }

        /// <summary>
        /// The index of the first item equal to item, or -1.
        /// </summary>
        public static int FindIndex<T>(this List<T> self, T item)
        {
            return self.IndexOf(item);
        }

        public static void Shuffle<T>(this List<T> self)
        {
            for (int i = self.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T tmp = self[i];
                self[i] = self[j];
                self[j] = tmp;
            }
        }

        public static List<T> Clone<T>(this List<T> self)
        {
            return new List<T>(self);
        }

        /// <summary>
        /// Makes the list hold exactly the items of source.
        /// </summary>
        public static void CopyFrom<T>(this List<T> self, IEnumerable<T> source)
        {
            self.Clear();
            self.AddRange(source);
        }

        /// <summary>
        /// Drops the items past count.
        /// </summary>
        public static void Crop<T>(this List<T> self, int count)
        {
            if (self.Count > count)
                self.RemoveRange(count, self.Count - count);
        }

        /// <summary>
        /// Makes the list count default items.
        /// </summary>
        public static void Fill<T>(this List<T> self, int count)
        {
            self.Clear();
            for (int i = 0; i < count; i++)
                self.Add(default(T));
        }

        /// <summary>
        /// The first item that match accepts with key, or default.
        /// </summary>
        public static T FindByKey<T, TKey>(this List<T> self, Func<T, TKey, bool> match, TKey key)
        {
            for (int i = 0; i < self.Count; i++)
            {
                if (match(self[i], key))
                    return self[i];
            }
            return default(T);
        }

        public static void SortByKey<T, TKey>(this List<T> self, Func<T, TKey> keySelector, bool ascending)
        {
            var comparer = Comparer<TKey>.Default;
            if (ascending)
                self.Sort((a, b) => comparer.Compare(keySelector(a), keySelector(b)));
            else
                self.Sort((a, b) => comparer.Compare(keySelector(b), keySelector(a)));
        }

        /// <summary>
        /// A random item, or default when the list is empty.
        /// </summary>
        public static T Range<T>(this List<T> self)
        {
            return self.Count > 0 ? self[UnityEngine.Random.Range(0, self.Count)] : default(T);
        }

        public static bool ContentEquals<T>(this List<T> self, List<T> other)
        {
            return ContentEquals(self, other, (l, r) => EqualityComparer<T>.Default.Equals(l, r));
        }

        /// <summary>
        /// Same count and the items at each index equal by itemEquals.
        /// </summary>
        public static bool ContentEquals<T>(this List<T> self, List<T> other, Func<T, T, bool> itemEquals)
        {
            if (self == null || other == null)
                return self == other;
            if (self.Count != other.Count)
                return false;
            for (int i = 0; i < self.Count; i++)
            {
                if (!itemEquals(self[i], other[i]))
                    return false;
            }
            return true;
        }

        public static string DumpString<T>(this IEnumerable<T> self, string separator)
        {
            var sb = new StringBuilder();
            bool first = true;
            foreach (var item in self)
            {
                if (!first)
                    sb.Append(separator);
                sb.Append(item);
                first = false;
            }
            return sb.ToString();
        }
    }
}
