/*
 * Stores items in a wrapped dictionary under keys that a caller-supplied selector derives from
 * each item, so callers add, remove and test items rather than keys. Every lookup recomputes the
 * key through GetKey, so an item is found again only if the selector still gives the key it had
 * when added; Verify walks all entries to confirm each stored key still matches its item.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Melvezo
{
    public class KeyItemDictionary<TKey, TItem> : IEnumerable, IEnumerable<TItem>
    {
        /// <summary>
        /// Holds the caller's dictionary itself, not a copy, so entries written here directly skip
        /// the selector and only Verify would notice a mismatch.
        /// </summary>
        public Dictionary<TKey, TItem> Raw;
        private Func<TItem, TKey> keySelector;

        public KeyItemDictionary(Dictionary<TKey, TItem> raw, Func<TItem, TKey> keySelector_)
        {
            Raw = raw;
            keySelector = keySelector_;
        }

        public TKey GetKey(TItem item)
        {
            if (item == null)
                return default(TKey);

            return keySelector(item);
        }

        public bool Add(TItem item)
        {
            if (item == null)
                return false;

            // TryAdd returns false and keeps the existing item when another item already has the
            // same key.
            return Raw.TryAdd(GetKey(item), item);
        }

        public bool Remove(TItem item)
        {
            if (item == null)
                return false;

            TKey key = GetKey(item);
            if (key == null)
                return false;

            return Raw.Remove(key);
        }

        public bool Contains(TItem item)
        {
            if (item == null)
                return false;

            TKey key = GetKey(item);
            if (key == null)
                return false;

            TItem stored = Raw.GetOrDefault(key);
            if (stored == null)
                return false;

            // Only the very same instance counts; an equal but distinct item stored under the same
            // key gives false.
            return ReferenceEquals(stored, item);
        }

        public bool Verify()
        {
            foreach (var pair in Raw)
            {
                var key = pair.Key;
                if (pair.Value == null)
                    return false;

                TKey correctKey = GetKey(pair.Value);
                if (!key.Equals(correctKey))
                    return false;
            }

            return true;
        }

        public Dictionary<TKey, TItem>.ValueCollection.Enumerator GetEnumerator()
        {
            return Raw.Values.GetEnumerator();
        }

        IEnumerator<TItem> IEnumerable<TItem>.GetEnumerator()
        {
            return Raw.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
