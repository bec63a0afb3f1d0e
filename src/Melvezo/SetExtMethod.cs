/*
 * Copies, compares and refills HashSet instances. The copy keeps the source's comparer. Both
 * ContentEquals overloads count two nulls as equal and one null as unequal.
 */
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// HashSet copies and comparison (HashSetExtMethod holds the rest).
    /// </summary>
    public static class SetExtMethod
    {
        public static HashSet<T> Clone<T>(this HashSet<T> self)
        {
            return new HashSet<T>(self, self.Comparer);
        }

        public static bool ContentEquals<T>(this HashSet<T> self, HashSet<T> other)
        {
            if (self == null || other == null)
                return self == other;
            return self.SetEquals(other);
        }

        public static bool ContentEquals<T>(this HashSet<T> self, HashSet<T> other, System.Func<T, T, bool> equals)
        {
            if (self == null || other == null)
                return self == other;
            // Each item of self must match some item of other under equals, found by a full scan
            // of other with no early exit; after that, the two counts must also be equal.
            foreach (var e in self)
            {
                bool found = false;
                foreach (var o in other)
                    found = found || equals(e, o);
                if (!found)
                    return false;
            }
            return self.Count == other.Count;
        }

        /// <summary>
        /// Makes the set hold exactly the items of source.
        /// </summary>
        public static void CopyFrom<T>(this HashSet<T> self, IEnumerable<T> source)
        {
            // Clearing first drops items that are not in source, and the set keeps its own
            // comparer.
            self.Clear();
            self.UnionWith(source);
        }
    }
}
