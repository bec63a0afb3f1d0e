/*
 * Keeps values under two or three keys by nesting ordinary dictionaries: the first key picks an
 * inner dictionary in Raw, and that inner dictionary is looked up by the next key or keys. The
 * two-key type makes an inner dictionary for a first key only when a value is added under it.
 * Lookups never create groups, so a miss costs at most two hash lookups. The three-key type holds
 * two-key dictionaries in its Raw, so its lookups pass through both levels.
 */
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// Dictionary with a two-part key, kept as a dictionary of dictionaries (Raw).
    /// </summary>
    public class Dictionary<TKey1, TKey2, TValue>
    {
        /// <summary>
        /// Public and mutable, so code that uses Raw directly can bypass GetInner and the
        /// comparers.
        /// </summary>
        public readonly System.Collections.Generic.Dictionary<TKey1, System.Collections.Generic.Dictionary<TKey2, TValue>> Raw;

        private IEqualityComparer<TKey2> comparer2;

        public Dictionary()
            : this(null, null)
        {
        }

        public Dictionary(IEqualityComparer<TKey1> comparer1, IEqualityComparer<TKey2> comparer2)
        {
            Raw = new System.Collections.Generic.Dictionary<TKey1, System.Collections.Generic.Dictionary<TKey2, TValue>>(comparer1);
            // Kept so GetInner can give every inner dictionary the same key comparer; null means
            // default equality.
            this.comparer2 = comparer2;
        }

        /// <summary>
        /// Throws when the pair of keys is already present, as Dictionary.Add does.
        /// </summary>
        public void Add(TKey1 key1, TKey2 key2, TValue value)
        {
            // GetInner makes key1's group on first use, so the only duplicate check is the inner
            // Add on key2.
            GetInner(key1).Add(key2, value);
        }

        public TValue GetOrDefault(TKey1 key1, TKey2 key2)
        {
            TValue value;
            // The bool is ignored: on a miss TryGetValue has already set value to default, e.g. 0
            // for int.
            TryGetValue(key1, key2, out value);
            return value;
        }

        public bool TryGetValue(TKey1 key1, TKey2 key2, out TValue value)
        {
            System.Collections.Generic.Dictionary<TKey2, TValue> inner;
            if (Raw.TryGetValue(key1, out inner))
                return inner.TryGetValue(key2, out value);
            value = default(TValue);
            return false;
        }

        public bool Contains(TKey1 key1, TKey2 key2)
        {
            System.Collections.Generic.Dictionary<TKey2, TValue> inner;
            return Raw.TryGetValue(key1, out inner) && inner.ContainsKey(key2);
        }

        /// <summary>
        /// Removes the entry only; the first key stays in Raw even when its group is left empty.
        /// </summary>
        public bool Remove(TKey1 key1, TKey2 key2)
        {
            System.Collections.Generic.Dictionary<TKey2, TValue> inner;
            return Raw.TryGetValue(key1, out inner) && inner.Remove(key2);
        }

        public void Clear()
        {
            // Drops every group, along with its inner dictionary.
            Raw.Clear();
        }

        protected System.Collections.Generic.Dictionary<TKey2, TValue> GetInner(TKey1 key1)
        {
            System.Collections.Generic.Dictionary<TKey2, TValue> inner;
            if (!Raw.TryGetValue(key1, out inner))
            {
                inner = new System.Collections.Generic.Dictionary<TKey2, TValue>(comparer2);
                // Raw.Add cannot hit a duplicate here because TryGetValue has just failed for
                // key1.
                Raw.Add(key1, inner);
            }
            return inner;
        }
    }

    /// <summary>
    /// Dictionary with a three-part key.
    /// </summary>
    public class Dictionary<TKey1, TKey2, TKey3, TValue>
    {
        public readonly System.Collections.Generic.Dictionary<TKey1, Dictionary<TKey2, TKey3, TValue>> Raw
            = new System.Collections.Generic.Dictionary<TKey1, Dictionary<TKey2, TKey3, TValue>>();

        /// <summary>
        /// Throws when the keys are already present, as Dictionary.Add does.
        /// </summary>
        public void Add(TKey1 key1, TKey2 key2, TKey3 key3, TValue value)
        {
            Dictionary<TKey2, TKey3, TValue> inner;
            if (!Raw.TryGetValue(key1, out inner))
            {
                // The inner two-key dictionaries use default comparers, since this type takes
                // none.
                inner = new Dictionary<TKey2, TKey3, TValue>();
                Raw.Add(key1, inner);
            }
            inner.Add(key2, key3, value);
        }

        public TValue GetOrDefault(TKey1 key1, TKey2 key2, TKey3 key3)
        {
            Dictionary<TKey2, TKey3, TValue> inner;
            // A missing key1 gives default without creating a group, unlike Add.
            return Raw.TryGetValue(key1, out inner) ? inner.GetOrDefault(key2, key3) : default(TValue);
        }
    }
}
