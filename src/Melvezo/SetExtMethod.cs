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

        /// <summary>
        /// Makes the set hold exactly the items of source.
        /// </summary>
        public static void CopyFrom<T>(this HashSet<T> self, IEnumerable<T> source)
        {
            self.Clear();
            self.UnionWith(source);
        }
    }
}
