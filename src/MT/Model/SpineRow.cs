/*
 * SpineRow keeps a spine's base colours and a part id per part kind in BaseInfo, and its cosmetics
 * as a list searched by Id. A part id becomes a source skin through CosmeticInfo.GetSourceSkin,
 * which looks the id up in GameDB.CharacterPartsTable and returns null for a null id or an id with
 * no row.
 */
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT.Model
{
    /// <summary>
    /// A character spine: its base costume (Info) and its cosmetics, the first being the default.
    /// </summary>
    public class SpineRow
    {
        public class BaseInfo
        {
            public BodyType BodyType;
            public Color BaseColor = Color.white;
            public Color GradientColor = Color.white;
            public Color PupilColor = Color.white;
            public Color PupilColor2 = Color.white;
            /// <summary>
            /// CharacterParts id by part kind.
            /// </summary>
            public Dictionary<PartKind, string> Parts = new Dictionary<PartKind, string>();

            public string Jacket => Parts.GetOrDefault(PartKind.Jacket);
            public string Pants => Parts.GetOrDefault(PartKind.Pants);

            public string GetSourceSkin(PartKind kind)
            {
                // The part id is passed on unchecked; a null id gives null there without a table
                // lookup.
                return CosmeticInfo.GetSourceSkin(Parts.GetOrDefault(kind));
            }
        }

        public string Id;
        public BaseInfo Info = new BaseInfo();
        public List<CosmeticInfo> Cosmetics = new List<CosmeticInfo>();

        public CosmeticInfo GetCosmeticInfo(string id)
        {
            // Linear search: null when no cosmetic has this Id, and the first one wins when two
            // share an Id.
            return Cosmetics.Find(x => x.Id == id);
        }
    }
}
