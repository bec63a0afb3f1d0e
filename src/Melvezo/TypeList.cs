/*
 * Holds an ordered, fixed sequence of Types with value equality and a hash computed once, so
 * instances can serve as dictionary keys. TypeListDepot caches lists of one to three types in
 * per-arity dictionaries keyed on those types. Repeated requests for the same types therefore
 * return the same TypeList instance. Lists can come from explicit types, a List<Type>, or
 * reflected method parameters.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System;

namespace Melvezo
{
    public class TypeList
    {
        /// <summary>
        /// Shared instance built from an empty array. IsEmpty is true and the hash is 0.
        /// </summary>
        public static readonly TypeList EMPTY = new TypeList();

        /// <summary>
        /// Elements must not change after construction: the hash is computed once from them, and
        /// Equals compares them element by element.
        /// </summary>
        public readonly Type[] Types;

        readonly int hashCode;

        #region Constructor
        public TypeList(params Type[] types)
        {
            Types = types;
            // Must run after Types is assigned, since CalcHashCode reads it.
            hashCode = CalcHashCode();
        }
        public TypeList(Type t1)
            : this(new Type[] { t1 })
        { }
        public TypeList(Type t1, Type t2)
            : this(new Type[] { t1, t2 })
        { }
        public TypeList(Type t1, Type t2, Type t3)
            : this(new Type[] { t1, t2, t3 })
        { }
        public TypeList(Type t1, Type t2, Type t3, Type t4)
            : this(new Type[] { t1, t2, t3, t4 })
        { }
        /// <summary>
        /// Copies the list into a new array, so later changes to the list do not affect this
        /// instance.
        /// </summary>
        public TypeList(List<Type> types)
            : this(types.ToArray())
        { }
        #endregion

        #region Property
        public bool IsEmpty { get { return Types.Length == 0; } }
        public int Count { get { return Types.Length; } }
        public Type this[int i] { get { return Types[i]; } }
        #endregion

        public override int GetHashCode()
        {
            return hashCode;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append('[');

            for (int i = 0; i < Types.Length; i++)
            {
                sb.Append(Types[i].GetCodableName());
                if (i != Types.Length - 1) sb.Append(", ");
            }

            sb.Append(']');
            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TypeList);
        }

        /// <summary>
        /// Compares types in order by reference, so the same types in a different order are not
        /// equal.
        /// </summary>
        public bool Equals(TypeList rhs)
        {
            if (rhs == null) return false;
            if (ReferenceEquals(this, rhs)) return true;
            if (Types.Length != rhs.Types.Length) return false;

            for (int i = 0; i < Types.Length; i++)
            {
                if (Types[i] != rhs.Types[i]) return false;
            }

            return true;
        }

        /// <summary>
        /// Lets callers compare against a List&lt;Type&gt; without building a TypeList. The order
        /// must match too.
        /// </summary>
        public bool Equals(List<Type> list)
        {
            if (list == null) return false;
            if (Types.Length != list.Count) return false;

            for (int i = 0; i < Types.Length; i++)
            {
                if (Types[i] != list[i]) return false;
            }

            return true;
        }

        public static bool operator ==(TypeList lhs, TypeList rhs)
        {
            // Uses ReferenceEquals because writing == here would call this operator again.
            if (ReferenceEquals(lhs, null)) return ReferenceEquals(rhs, null);
            return lhs.Equals(rhs);
        }

        public static bool operator !=(TypeList lhs, TypeList rhs)
        {
            return !(lhs == rhs);
        }

        int CalcHashCode()
        {
            // An empty list hashes to 0 without entering the loop.
            if (IsEmpty) return 0;

            unchecked
            {
                // https://github.com/dotnet/coreclr/blob/master/src/mscorlib/src/System/Collections/Generic/ObjectEqualityComparer.cs
                // See System.Collections.Generic.ObjectEqualityComparer<T>.GetHashCode()
                // & System.Tuple.CombineHashCodes(int h1, int h2)

                int result = 1502939027;
                foreach (var type in Types)
                {
                    // Each step multiplies the running value and adds the next type's hash, so
                    // order matters: [A, B] and [B, A] usually hash differently. Overflow wraps
                    // inside unchecked.
                    result = (result * -1521134295) + type.GetHashCode();
                }
                return result;
            }
        }
    }


    public class TypeListDepot
    {
        public TypeListDepot()
        { }

        public TypeList Get(Type t1)
        {
            var result = storage.Arg1ToTl.GetOrDefault(t1);
            // A miss builds and stores a new list, so later calls with the same type return this
            // same reference.
            if (result == null)
            {
                result = new TypeList(t1);
                storage.Arg1ToTl.Add(t1, result);
            }

            return result;
        }

        public TypeList Get(Type t1, Type t2)
        {
            var result = storage.Arg2ToTl.GetOrDefault(t1, t2);
            if (result == null)
            {
                result = new TypeList(t1, t2);
                storage.Arg2ToTl.Add(t1, t2, result);
            }

            return result;
        }


        public TypeList Get(Type t1, Type t2, Type t3)
        {
            var result = storage.Arg3ToTl.GetOrDefault(t1, t2, t3);
            if (result == null)
            {
                result = new TypeList(t1, t2, t3);
                storage.Arg3ToTl.Add(t1, t2, t3, result);
            }

            return result;
        }

        public TypeList Get(List<Type> types)
        {
            // Dispatches on count to the fixed-arity overloads. An empty list or one with more
            // than three types throws, and EMPTY is never returned.
            switch (types.Count)
            {
                case 1: return Get(types[0]);
                case 2: return Get(types[0], types[1]);
                case 3: return Get(types[0], types[1], types[2]);
                default:
                    throw new System.Exception("Max 3 parameter supported.");
            }
        }

        public TypeList Get(ParameterInfo[] pi)
        {
            switch (pi.Length)
            {
                // Only each parameter's declared type is used, so methods with matching parameter
                // types share one TypeList.
                case 1: return Get(pi[0].ParameterType);
                case 2: return Get(pi[0].ParameterType, pi[1].ParameterType);
                case 3: return Get(pi[0].ParameterType, pi[1].ParameterType, pi[2].ParameterType);
                default:
                    throw new System.Exception("Max 3 parameter supported.");
            }
        }

        #region Storage
        /// <summary>
        /// One cache per arity, each keyed on the types in order.
        /// </summary>
        class Storage
        {
            public Dictionary<Type, TypeList> Arg1ToTl = new Dictionary<Type, TypeList>();
            public Dictionary<Type, Type, TypeList> Arg2ToTl = new Dictionary<Type, Type, TypeList>();
            public Dictionary<Type, Type, Type, TypeList> Arg3ToTl = new Dictionary<Type, Type, Type, TypeList>();
        }
        Storage storage = new Storage();
        #endregion
    }
}
