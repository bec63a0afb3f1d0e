/*
 * Boxes an IdKey in a reference type so a key can be null, with equality and hashing delegated to
 * the wrapped value.
 */
namespace Melvezo
{
    public class IdKeyRef
    {
        public readonly IdKey Value;

        public IdKeyRef(IdKey value) => Value = value;

        public override string ToString() => Value.ToString();

        public override bool Equals(object rhs)
        {
            var rhs2 = rhs as IdKeyRef;
            if (rhs2 == null) return false;
            else return Value == rhs2.Value;
        }

        public bool Equals(IdKeyRef rhs)
        {
            if (rhs == null) return false;
            return Value == rhs.Value;
        }

        public override int GetHashCode() => Value.GetHashCode();
        
        /// <summary>
        /// Two nulls are equal, and a null is unequal to any instance; otherwise only the wrapped
        /// values are compared, never the references.
        /// </summary>
        public static bool operator == (IdKeyRef lhs, IdKeyRef rhs)
        {
            if (ReferenceEquals(lhs, null) && ReferenceEquals(rhs, null)) return true;
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null)) return false;
            return lhs.Value == rhs.Value;
        }
        
        public static bool operator != (IdKeyRef lhs, IdKeyRef rhs)
        {
            if (ReferenceEquals(lhs, null) && ReferenceEquals(rhs, null)) return false;
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null)) return true;
            return lhs.Value != rhs.Value;
        }
        
        /// <summary>
        /// Reads Value directly, so casting a null reference throws a NullReferenceException.
        /// </summary>
        public static explicit operator long(IdKeyRef lhs) => (long)lhs.Value;
    }
}
