/*
 * A value type naming a costume or colour choice by item type, character id and costume id. It is
 * compared field by field, so it can key sets and dictionaries. GetUniqueKey and FromUniqueKey
 * turn it into a slash-separated string and back.
 */
using System;

namespace MT.Common
{
    /// <summary>
    /// A costume part of one character, keyed "ItemType/CharacterId/CostumeId".
    /// </summary>
    [Serializable]
    public struct CostumeItem : IEquatable<CostumeItem>
    {
        public CostumeItemType ItemType;
        public string CharacterId;
        public string CostumeId;

        public CostumeItem(CostumeItemType itemType, string characterId, string costumeId)
        {
            ItemType = itemType;
            CharacterId = characterId;
            CostumeId = costumeId;
        }

        public string GetUniqueKey()
        {
            // Ids must not contain '/', or FromUniqueKey reads back more than three parts and
            // throws.
            return ItemType + "/" + CharacterId + "/" + CostumeId;
        }

        /// <summary>
        /// Throws on a key that is not "ItemType/CharacterId/CostumeId".
        /// </summary>
        public static CostumeItem FromUniqueKey(string key)
        {
            var parts = key.Split('/');
            if (parts.Length != 3) throw new FormatException("Bad costume key: " + key);
            // Enum.Parse accepts the name that ItemType's ToString wrote and throws on an unknown
            // one; the two id parts may be empty strings.
            return new CostumeItem((CostumeItemType)Enum.Parse(typeof(CostumeItemType), parts[0]), parts[1], parts[2]);
        }

        /// <summary>
        /// The costume id, or null for an Unknown item (nothing worn).
        /// </summary>
        public string GetValidCostumeId()
        {
            // An empty or null costume id also counts as nothing worn.
            return ItemType == CostumeItemType.Unknown || string.IsNullOrEmpty(CostumeId) ? null : CostumeId;
        }

        public bool Equals(CostumeItem other)
        {
            return ItemType == other.ItemType && CharacterId == other.CharacterId && CostumeId == other.CostumeId;
        }

        public override bool Equals(object obj)
        {
            return obj is CostumeItem other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(ItemType, CharacterId, CostumeId);
        }

        public static bool operator ==(CostumeItem a, CostumeItem b) => a.Equals(b);
        public static bool operator !=(CostumeItem a, CostumeItem b) => !a.Equals(b);
    }
}
