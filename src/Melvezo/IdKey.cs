/*
 * Wraps a 64-bit integer as an ordered, equatable key and makes new keys from a shared counter.
 * IdKey compares and hashes by its raw value alone. IdKeyGenerator builds each key from whatever
 * Seed.Increase returns.
 */
using System;

namespace Melvezo
{
    public struct IdKey : IEquatable<IdKey>
    {
        public static readonly IdKey Invalid = new IdKey(0);

        private readonly long raw;

        public IdKey(long value) => raw = value;

        public override string ToString() => raw.ToString();

        public override bool Equals(object rhs)
        {
            if (rhs == null) return false;
            // The exact type check means a boxed long holding the same number is not equal to the
            // key.
            if (rhs.GetType() != typeof(IdKey)) return false;
            return this == (IdKey)rhs;
        }

        public bool Equals(IdKey rhs) => raw == rhs.raw;

        /// <summary>
        /// XORs the high and low 32 bits, so raw 0x1_00000001 (high 1, low 1) hashes to 0, the same
        /// as raw 0.
        /// </summary>
        public override int GetHashCode()
        {
            var raw1 = (int)(raw >> 32);
            var raw2 = (int)(raw);
            return raw1 ^ raw2;
        }
        
        /// <summary>
        /// A null, empty or non-numeric string yields Invalid, whose raw value is 0, so a parsed
        /// "0" looks the same as a failed parse.
        /// </summary>
        public static IdKey From(string str)
        {
            if (Int64.TryParse(str, out long value)) return new IdKey(value);
            return Invalid;
        }
        
        public static bool operator == (IdKey lhs, IdKey rhs) => lhs.raw == rhs.raw;
        public static bool operator != (IdKey lhs, IdKey rhs) => lhs.raw != rhs.raw;
        public static bool operator <(IdKey lhs, IdKey rhs) => lhs.raw < rhs.raw;
        public static bool operator >(IdKey lhs, IdKey rhs) => lhs.raw > rhs.raw;
        public static bool operator <=(IdKey lhs, IdKey rhs) => lhs.raw <= rhs.raw;
        public static bool operator >=(IdKey lhs, IdKey rhs) => lhs.raw >= rhs.raw;
        
        public static explicit operator long(IdKey lhs) => lhs.raw;
    }

    public class IdKeyGenerator
    {
        public SyncLong Seed = new SyncLong(0);

        public IdKeyGenerator(long seed = 0)
        {
            Seed.Set(seed);
        }

        public void SetSeed(long seed)
        {
            Seed.Set(seed);
        }

        public IdKey Generate()
        {
            return new IdKey(Seed.Increase());
        }
    }
}
