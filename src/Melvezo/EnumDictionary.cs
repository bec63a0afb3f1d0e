/*
 * Wraps a Dictionary<int, TValue>. Each enum key is turned into its int by BitConvert.Enum32ToInt
 * on the way in and turned back by IntToEnum32 when enumerating.
 */
using System.Collections;
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// Dictionary keyed by an enum, kept by the enum's int value as EnumHashSet does.
    /// </summary>
    public class EnumDictionary<TEnum, TValue> : IEnumerable<KeyValuePair<TEnum, TValue>>
        where TEnum : struct
    {
        /// <summary>
        /// Public so callers can use int keys directly; these are the same keys the enum-keyed
        /// methods produce.
        /// </summary>
        public readonly Dictionary<int, TValue> Raw = new Dictionary<int, TValue>();

        public TValue this[TEnum key]
        {
            // The indexer is read-only and throws KeyNotFoundException from the inner dictionary
            // for a missing key; writes go through Add or AddOrUpdate.
            get { return Raw[BitConvert.Enum32ToInt(key)]; }
        }

        public Dictionary<int, TValue>.ValueCollection Values
        {
            get { return Raw.Values; }
        }

        /// <summary>
        /// Throws when the key is already present, as Dictionary.Add does.
        /// </summary>
        public void Add(TEnum key, TValue value)
        {
            Raw.Add(BitConvert.Enum32ToInt(key), value);
        }

        public void AddOrUpdate(TEnum key, TValue value)
        {
            Raw[BitConvert.Enum32ToInt(key)] = value;
        }

        public bool ContainsKey(TEnum key)
        {
            return Raw.ContainsKey(BitConvert.Enum32ToInt(key));
        }

        public TValue GetOrDefault(TEnum key)
        {
            TValue value;
            // The return value is ignored because TryGetValue leaves value as default(TValue),
            // such as null or 0, when the key is absent.
            Raw.TryGetValue(BitConvert.Enum32ToInt(key), out value);
            return value;
        }

        public void Clear()
        {
            Raw.Clear();
        }

        public IEnumerator<KeyValuePair<TEnum, TValue>> GetEnumerator()
        {
            // Order follows the inner dictionary; each int key is converted back to the enum as it
            // is yielded.
            foreach (var pair in Raw)
                yield return new KeyValuePair<TEnum, TValue>(BitConvert.IntToEnum32<TEnum>(pair.Key), pair.Value);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
