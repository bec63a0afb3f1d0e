/*
 * A key and value struct with implicit conversions to and from KeyValuePair and value equality
 * over both fields, null-aware for reference types.
 */
using System.Collections.Generic;

namespace Melvezo
{
    public struct Pair<TKey, TValue>
    {
        public TKey Key;
        public TValue Value;

        public Pair(TKey k, TValue v)
        {
            Key = k;
            Value = v;
        }

        public Pair(KeyValuePair<TKey, TValue> p)
        {
            Key = p.Key;
            Value = p.Value;
        }

        public static implicit operator Pair<TKey, TValue>(KeyValuePair<TKey, TValue> p)
        {
            return new Pair<TKey, TValue>(p);
        }

        public static implicit operator KeyValuePair<TKey, TValue>(Pair<TKey, TValue> p)
        {
            return new KeyValuePair<TKey, TValue>(p.Key, p.Value);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // Only a boxed Pair with the same type arguments can be equal; any other type,
            // including a boxed KeyValuePair, gives false.
            if (obj is Pair<TKey, TValue>)
            {
                Pair<TKey, TValue> p = (Pair<TKey, TValue>)obj;
                return Equals(p);
            }

            return false;
        }

        /// <summary>
        /// Two null keys or two null values count as equal, and a null against a non-null never
        /// does; otherwise the element's own Equals decides, key first, then value.
        /// </summary>
        public bool Equals(Pair<TKey, TValue> rhs)
        {
            if (Key == null)
            {
                if (rhs.Key != null)
                    return false;
            }
            else
            {
                if (rhs.Key == null)
                    return false;

                if (Key.Equals(rhs.Key) == false)
                    return false;
            }

            if (Value == null)
            {
                if (rhs.Value != null)
                    return false;
            }
            else
            {
                if (rhs.Value == null)
                    return false;

                if (Value.Equals(rhs.Value) == false)
                    return false;
            }

            return true;
        }

        public static bool operator ==(Pair<TKey, TValue> lhs, Pair<TKey, TValue> rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(Pair<TKey, TValue> lhs, Pair<TKey, TValue> rhs)
        {
            return !(lhs == rhs);
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                // EqualityComparer.Default hashes null as 0, and multiplying the key hash by 397
                // before the XOR keeps an equal key and value hash from cancelling to 0.
                return (EqualityComparer<TKey>.Default.GetHashCode(Key) * 397) ^ EqualityComparer<TValue>.Default.GetHashCode(Value);
            }
        }
    }
}
