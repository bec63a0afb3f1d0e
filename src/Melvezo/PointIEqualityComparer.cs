/*
 * Compares PointI keys by their two fields and hashes them with PointI.GetHashCode.
 */
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// PointI keys without boxing.
    /// </summary>
    public class PointIEqualityComparer : IEqualityComparer<PointI>
    {
        public static readonly PointIEqualityComparer Default = new PointIEqualityComparer();

        public bool Equals(PointI a, PointI b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public int GetHashCode(PointI p)
        {
            // Same hash as PointI itself, consistent with the field test in Equals.
            return p.GetHashCode();
        }
    }
}
