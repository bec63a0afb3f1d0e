using System;
using System.Collections.Generic;

namespace Melvezo
{
    public static class DictionaryExtMethod
    {
        public static TValue GetOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> self, TKey key, TValue defValue = default(TValue))
        {
            TValue value;
            return self.TryGetValue(key, out value) ? value : defValue;
        }

        public static TValue GetOrDefault<TKey, TValue>(this ReadOnlyDictionary<TKey, TValue> self, TKey key, TValue defValue = default(TValue))
        {
            TValue value;
            return self.TryGetValue(key, out value) ? value : defValue;
        }

        /// <summary>
        /// The value under key, made and added first when there is none.
        /// </summary>
        public static TValue GetOrNew<TKey, TValue>(this Dictionary<TKey, TValue> self, TKey key) where TValue : new()
        {
            TValue value;
            if (!self.TryGetValue(key, out value))
            {
                value = new TValue();
                self.Add(key, value);
            }
            return value;
        }

        /// <summary>
        /// True when the key was added, false when its value was replaced.
        /// </summary>
        public static bool AddOrUpdate<TKey, TValue>(this Dictionary<TKey, TValue> self, TKey key, TValue value)
        {
            bool added = !self.ContainsKey(key);
            self[key] = value;
            return added;
        }

        public static void Add<TKey, TValue>(this Dictionary<TKey, TValue> self, KeyValuePair<TKey, TValue> pair)
        {
            self.Add(pair.Key, pair.Value);
        }

        /// <summary>
        /// An empty Pair of the dictionary's key and value types, to fill and add.
        /// </summary>
        public static Pair<TKey, TValue> Pair<TKey, TValue>(this Dictionary<TKey, TValue> self)
        {
            return default(Pair<TKey, TValue>);
        }

        public static Dictionary<TKey, TValue> Clone<TKey, TValue>(this Dictionary<TKey, TValue> self)
        {
            return new Dictionary<TKey, TValue>(self, self.Comparer);
        }

        /// <summary>
        /// Makes the dictionary hold exactly the entries of source.
        /// </summary>
        public static void CopyFrom<TKey, TValue>(this Dictionary<TKey, TValue> self, Dictionary<TKey, TValue> source)
        {
            self.Clear();
            foreach (var pair in source) self.Add(pair.Key, pair.Value);
        }

        public static bool ContentEquals<TKey, TValue>(this Dictionary<TKey, TValue> self, Dictionary<TKey, TValue> other)
        {
            return ContentEquals(self, other, (l, r) => EqualityComparer<TValue>.Default.Equals(l, r));
        }

        /// <summary>
        /// Same keys, and the values under each key equal by valueEquals.
        /// </summary>
        public static bool ContentEquals<TKey, TValue>(this Dictionary<TKey, TValue> self, Dictionary<TKey, TValue> other, Func<TValue, TValue, bool> valueEquals)
        {
            if (self == null || other == null)
                return self == other;
            if (self.Count != other.Count)
                return false;
            foreach (var pair in self)
            {
                TValue value;
                if (!other.TryGetValue(pair.Key, out value) || !valueEquals(pair.Value, value))
                    return false;
            }
            return true;
        }
    }
}
