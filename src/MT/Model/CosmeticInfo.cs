using UnityEngine;

namespace MT.Model
{
    /// <summary>
    /// A hair and accessory pair (CharacterParts ids) with the face colors that go with it.
    /// </summary>
    public class CosmeticInfo
    {
        public string Id;
        public string Hair;
        public string Accessory;
        public Color HairColor = Color.white;
        public Color HairColor2 = Color.white;
        public Color EyebrowColor = Color.white;
        public Color EyelashesColor = Color.white;
        public Color LipsColor = Color.white;

        public string GetSourceSkin(PartKind kind)
        {
            return GetSourceSkin(kind == PartKind.Hair ? Hair : kind == PartKind.Accessory ? Accessory : null);
        }

        /// <summary>
        /// The skin of a CharacterParts row, or null for an unknown part.
        /// </summary>
        public static string GetSourceSkin(string partId)
        {
            var row = partId == null ? null : GameDB.CharacterPartsTable[partId];
            return row == null ? null : row.SourceSkin;
        }
    }
}
