/*
 * An IEqualityComparer that defers to CostumeItem's own Equals and GetHashCode, with one shared
 * Default instance.
 */
using System.Collections.Generic;

namespace MT.Common
{
    public class CostumeItemEqualityComparer : IEqualityComparer<CostumeItem>
    {
        public static readonly CostumeItemEqualityComparer Default = new CostumeItemEqualityComparer();

        public bool Equals(CostumeItem x, CostumeItem y) => x.Equals(y);
        public int GetHashCode(CostumeItem obj) => obj.GetHashCode();
    }
}
