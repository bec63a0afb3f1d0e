/*
 * Wraps an existing Dictionary and exposes it through the generic and non-generic dictionary and
 * collection interfaces, passing reads straight to it while every mutating member throws
 * NotSupportedException. The wrapper keeps the caller's dictionary reference rather than a copy,
 * so changes made to that dictionary through other references show up here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Melvezo
{
    public class ReadOnlyDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>,
                                                    ICollection<KeyValuePair<TKey, TValue>>,
                                                    IDictionary<TKey, TValue>,
                                                    IEnumerable,
                                                    ICollection,
                                                    IDictionary
    {
        private Dictionary<TKey, TValue> dict;

        public ReadOnlyDictionary(Dictionary<TKey, TValue> dict_)
        {
            dict = dict_;
        }

        /// <summary>
        /// Returns the Dictionary's struct enumerator so a foreach over this type avoids boxing;
        /// the explicit interface versions below return the same enumerator boxed.
        /// </summary>
        public Dictionary<TKey, TValue>.Enumerator GetEnumerator()
        {
            return dict.GetEnumerator();
        }

        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            return dict.GetEnumerator();
        }

        public void Add(KeyValuePair<TKey, TValue> pair)
        {
            throw new NotSupportedException("ReadOnlyDictionary");
        }

        public void Clear()
        {
            throw new NotSupportedException("ReadOnlyDictionary");
        }

        public bool Contains(KeyValuePair<TKey, TValue> pair)
        {
            // Resolves to LINQ's Enumerable.Contains, which defers to the dictionary's own
            // collection lookup, so both key and value must match.
            return dict.Contains(pair);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)dict).CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<TKey, TValue> pair)
        {
            throw new NotSupportedException("ReadOnlyDictionary");
        }

        public int Count
        {
            get { return dict.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public void Add(TKey key, TValue value)
        {
            throw new NotSupportedException("ReadOnlyDictionar");
        }

        public bool ContainsKey(TKey key)
        {
            return dict.ContainsKey(key);
        }

        public bool Remove(TKey key)
        {
            throw new NotSupportedException("ReadOnlyDictionary");
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return dict.TryGetValue(key, out value);
        }

        public TValue this[TKey key]
        {
            // Throws KeyNotFoundException for a missing key, unlike the non-generic indexer below.
            get { return dict[key]; }
            set { throw new NotSupportedException("ReadOnlyDictionary"); }
        }

        public ICollection<TKey> Keys
        {
            // Hands out the dictionary's own live key collection, whose mutating methods already
            // throw.
            get { return dict.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return dict.Values; }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return dict.GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)dict).CopyTo(array, index);
        }

        public bool IsSynchronized
        {
            get { return ((ICollection)dict).IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return ((ICollection)dict).SyncRoot; }
        }

        public void Add(object key, object value)
        {
            throw new NotSupportedException("ReadOnlyDictionary");
        }

        public bool Contains(object key)
        {
            // The non-generic Contains checks keys, not pairs, and returns false for a key of
            // another type.
            return ((IDictionary)dict).Contains(key);
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            return dict.GetEnumerator();
        }

        public void Remove(object key)
        {
            throw new NotSupportedException("ReadOnlyDictionary");
        }

        public bool IsFixedSize
        {
            // Reported fixed since no member can add or remove entries through this wrapper.
            get { return true; }
        }

        ICollection IDictionary.Keys
        {
            get { return dict.Keys; }
        }

        ICollection IDictionary.Values
        {
            get { return dict.Values; }
        }

        public object this[object key]
        {
            // Returns null when the key is missing or of another type instead of throwing.
            get { return ((IDictionary)dict)[key]; }
            set { throw new NotSupportedException("ReadOnlyDictionary"); }
        }
    }
}
