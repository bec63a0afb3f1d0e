using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Melvezo
{
    /// <summary>
    /// <typeparam name="T">enum type</typeparam>
    /// </summary>
    public class EnumHashSet<T>
        : IEnumerable<T>
        , ICollection<T>
        where T : struct
    {
        /// <summary>
        /// raw data
        /// </summary>
        public readonly HashSet<int> Raw;

        /// <summary>
        /// empty HashSet
        /// </summary>
        public EnumHashSet()
        {
            // Values are kept as their int form, so every member converts with ToInternalKey on
            // the way in and ToExternalKey on the way out.
            Raw = new HashSet<int>();
        }

        /// <summary>
        /// HashSet with collection
        /// </summary>
        public EnumHashSet(IEnumerable<T> collection)
        {
            // Adding through Add keeps each element going through the same int conversion as later
            // lookups; duplicate enum values collapse to one entry.
            Raw = new HashSet<int>();
            foreach (var element in collection)
            {
                Add(element);
            }
        }

        /// <summary>
        /// Count
        /// </summary>
        public int Count
        {
            get { return Raw.Count; }
        }

        /// <summary>
        /// add
        /// </summary>
        /// <returns>Item (was added/was not added)</returns>
        public bool Add(T key)
        {
            // Returns false when the value was already present, as HashSet.Add does.
            return Raw.Add(ToInternalKey(key));
        }

        /// <summary>
        /// clear
        /// </summary>
        public void Clear()
        {
            Raw.Clear();
        }

        /// <summary>
        /// contains
        /// </summary>
        public bool Contains(T key)
        {
            return Raw.Contains(ToInternalKey(key));
        }

        /// <summary>
        /// remove
        /// </summary>
        public bool Remove(T key)
        {
            return Raw.Remove(ToInternalKey(key));
        }

        /// <summary>
        /// remove where
        /// </summary>
        public int RemoveWhere(Predicate<T> predicate)
        {
            // Each stored int is turned back into T before the predicate sees it, so callers test
            // enum values, never raw ints.
            return Raw.RemoveWhere((e) => predicate(ToExternalKey(e)));
        }

        /// <summary>
        /// trim excess
        /// </summary>
        public void TrimExcess()
        {
            Raw.TrimExcess();
        }

        /// <summary>
        /// intersect with other
        /// </summary>
        public void IntersectWith(EnumHashSet<T> other)
        {
            // Both sides already hold ints, so the raw sets are combined directly without
            // converting each element.
            Raw.IntersectWith(other.Raw);
        }

        /// <summary>
        /// intersect with other
        /// </summary>
        public void IntersectWith(IEnumerable<T> other)
        {
            // The sequence is converted lazily by Select while the raw set walks it, so other is
            // enumerated once, inside this call.
            Raw.IntersectWith(other.Select(ToInternalKey));
        }

        /// <summary>
        /// except with
        /// </summary>
        public void ExceptWith(EnumHashSet<T> other)
        {
            Raw.ExceptWith(other.Raw);
        }

        /// <summary>
        /// except with
        /// </summary>
        public void ExceptWith(IEnumerable<T> other)
        {
            // Values in other that are not in this set are ignored, as with HashSet.ExceptWith.
            Raw.ExceptWith(other.Select(ToInternalKey));
        }

        /// <summary>
        /// overlaps
        /// </summary>
        public bool Overlaps(EnumHashSet<T> other)
        {
            return Raw.Overlaps(other.Raw);
        }

        /// <summary>
        /// overlaps
        /// </summary>
        public bool Overlaps(IEnumerable<T> other)
        {
            return Raw.Overlaps(other.Select(ToInternalKey));
        }

        /// <summary>
        /// SetEquals
        /// </summary>
        public bool SetEquals(EnumHashSet<T> other)
        {
            return Raw.SetEquals(other.Raw);
        }

        /// <summary>
        /// SetEquals
        /// </summary>
        public bool SetEquals(IEnumerable<T> other)
        {
            // Duplicates in other do not matter, since set equality compares distinct members
            // only.
            return Raw.SetEquals(other.Select(ToInternalKey));
        }

        /// <summary>
        /// symmetric except with
        /// </summary>
        public void SymmetricExceptWith(EnumHashSet<T> other)
        {
            Raw.SymmetricExceptWith(other.Raw);
        }

        /// <summary>
        /// symmetric except with
        /// </summary>
        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            // Values in both sets are dropped and values in only one are kept; duplicates in other
            // count once.
            Raw.SymmetricExceptWith(other.Select(ToInternalKey));
        }

        /// <summary>
        /// union
        /// </summary>
        public void UnionWith(EnumHashSet<T> other)
        {
            Raw.UnionWith(other.Raw);
        }

        /// <summary>
        /// union
        /// </summary>
        public void UnionWith(IEnumerable<T> other)
        {
            Raw.UnionWith(other.Select(ToInternalKey));
        }

        /// <summary>
        /// is subset off
        /// </summary>
        public bool IsSubsetOf(EnumHashSet<T> other)
        {
            // An empty set is a subset of any other set, including an empty one.
            return Raw.IsSubsetOf(other.Raw);
        }

        /// <summary>
        /// is subset off
        /// </summary>
        public bool IsSubsetOf(IEnumerable<T> other)
        {
            return Raw.IsSubsetOf(other.Select(ToInternalKey));
        }

        /// <summary>
        /// is proper subset off
        /// </summary>
        public bool IsProperSubsetOf(EnumHashSet<T> other)
        {
            // True only when other holds every member of this set plus at least one more.
            return Raw.IsProperSubsetOf(other.Raw);
        }

        /// <summary>
        /// is proper subset off
        /// </summary>
        public bool IsProperSubsetOf(IEnumerable<T> other)
        {
            return Raw.IsProperSubsetOf(other.Select(ToInternalKey));
        }

        /// <summary>
        /// is superset off
        /// </summary>
        public bool IsSupersetOf(EnumHashSet<T> other)
        {
            return Raw.IsSupersetOf(other.Raw);
        }

        /// <summary>
        /// is superset off
        /// </summary>
        public bool IsSupersetOf(IEnumerable<T> other)
        {
            return Raw.IsSupersetOf(other.Select(ToInternalKey));
        }

        /// <summary>
        /// is proper superset off
        /// </summary>
        public bool IsProperSupersetOf(EnumHashSet<T> other)
        {
            return Raw.IsProperSupersetOf(other.Raw);
        }

        /// <summary>
        /// is proper superset off
        /// </summary>
        public bool IsProperSupersetOf(IEnumerable<T> other)
        {
            return Raw.IsProperSupersetOf(other.Select(ToInternalKey));
        }

        /// <summary>
        /// get enumerator
        /// </summary>
        public Enumerator GetEnumerator()
        {
            // The struct enumerator wraps the HashSet enumerator, so a foreach over this type does
            // not box.
            return new Enumerator(Raw.GetEnumerator());
        }

        /// <summary>
        /// is read only
        /// </summary>
        bool ICollection<T>.IsReadOnly
        {
            // Forwards to the int collection so the answer matches the underlying HashSet.
            get { return RawTypedCollection.IsReadOnly; }
        }

        /// <summary>
        /// add
        /// </summary>
        void ICollection<T>.Add(T item)
        {
            // The interface Add returns nothing, so whether the value was new is discarded here.
            RawTypedCollection.Add(ToInternalKey(item));
        }

        /// <summary>
        /// contains
        /// </summary>
        bool ICollection<T>.Contains(T item)
        {
            return RawTypedCollection.Contains(ToInternalKey(item));
        }

        /// <summary>
        /// copy to
        /// </summary>
        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            // No bounds check is made before writing; array must have room for Count items from
            // arrayIndex on.
            foreach (var key in Raw)
            {
                array[arrayIndex++] = ToExternalKey(key);
            }
        }

        /// <summary>
        /// remove
        /// </summary>
        bool ICollection<T>.Remove(T item)
        {
            return RawTypedCollection.Remove(ToInternalKey(item));
        }

        /// <summary>
        /// get enumerator
        /// </summary>
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            // The interface form returns the same struct enumerator, boxed to IEnumerator<T>.
            return new Enumerator(Raw.GetEnumerator());
        }

        /// <summary>
        /// get enumerator
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerator(Raw.GetEnumerator());
        }

        /// <summary>
        /// <see cref="Object" />
        /// </summary>
        public override bool Equals(object rhs)
        {
            if (rhs == null) return false;
            // Only the exact same type passes, so a set of a different enum type, or a subclass,
            // is never equal.
            if (rhs.GetType() != GetType()) return false;
            return Equals((EnumHashSet<T>)rhs);
        }

        /// <summary>
        /// <see cref="Object" />
        /// </summary>
        public bool Equals(EnumHashSet<T> rhs)
        {
            // Compares the two raw sets with HashSet.Equals, which is reference equality, so two
            // sets with the same members are not equal unless they share the same Raw.
            return Raw.Equals(rhs.Raw);
        }

        /// <summary>
        /// <see cref="Object" />
        /// </summary>
        public override int GetHashCode()
        {
            // Matches Equals: the hash comes from the raw set object, not from its contents.
            return Raw.GetHashCode();
        }

        /// <summary>
        /// <see cref="Object" />
        /// </summary>
        public override string ToString()
        {
            // Prints the type name only, not the members.
            return GetType().ToString();
        }

        /// <summary>
        /// ToInternalKey
        /// </summary>
        private static int ToInternalKey(T key)
        {
            // Every stored key goes through this conversion; reads must use ToExternalKey so the
            // round trip gives the same enum value.
            return BitConvert.Enum32ToInt(key);
        }

        /// <summary>
        /// ToExternalKey
        /// </summary>
        private static T ToExternalKey(int key)
        {
            return BitConvert.IntToEnum32<T>(key);
        }

        /// <summary>
        /// type ICollection
        /// </summary>
        ICollection<int> RawTypedCollection
        {
            // Lets the explicit ICollection<T> members call the ICollection<int> side of the raw
            // set.
            get { return Raw; }
        }

        /// <summary>
        /// <see cref="IEnumerator{T}" />
        /// </summary>
        public struct Enumerator
            : IEnumerator
            , IDisposable
            , IEnumerator<T>
        {
            /// <summary>
            /// Held by value and mutated by MoveNext, so this field must not be readonly or copied
            /// between calls.
            /// </summary>
            private HashSet<int>.Enumerator enumerator;

            /// <summary>
            /// wraps the enumerator of the raw set
            /// </summary>
            internal Enumerator(HashSet<int>.Enumerator enumerator_)
            {
                enumerator = enumerator_;
            }

            /// <summary>
            /// <see cref="IEnumerator{T}" />
            /// </summary>
            public T Current
            {
                // Converts on each read, so Current is the enum value for the int the raw
                // enumerator is on.
                get { return ToExternalKey(enumerator.Current); }
            }

            /// <summary>
            /// <see cref="IEnumerator{T}" />
            /// </summary>
            public void Dispose()
            {
                enumerator.Dispose();
            }

            /// <summary>
            /// <see cref="IEnumerator{T}" />
            /// </summary>
            public bool MoveNext()
            {
                return enumerator.MoveNext();
            }

            /// <summary>
            /// <see cref="IEnumerator{T}" />
            /// </summary>
            object IEnumerator.Current
            {
                get { return ToExternalKey(enumerator.Current); }
            }

            /// <summary>
            /// <see cref="IEnumerator{T}" />
            /// </summary>
            void IEnumerator.Reset()
            {
                ((IEnumerator)enumerator).Reset();
            }
        }
    }
}
