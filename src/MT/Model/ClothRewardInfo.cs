/*
 * Holds a clothing reward for one character as a list of part ids. It turns those ids into costume
 * items by looking each one up in the parts table, and it writes and reads itself as JSON.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using Newtonsoft.Json;
using UnityEngine;

namespace MT.Model
{
    public class ClothRewardInfo : RewardInfo
    {
        public string CharacterId;
        public List<string> RewardClothes = new List<string>(); // RewardClothes

        public override RewardInfo Clone()
        {
            // The list is copied into a new one, so the clone and the original can be changed
            // independently.
            return new ClothRewardInfo()
            {
                Type = Type,
                CharacterId = CharacterId,
                RewardClothes = new List<string>(RewardClothes)
            };
        }

        /// <summary>
        /// Ids missing from CharacterPartsTable, or whose kind is neither Jacket nor Pants, are
        /// skipped with a warning. The result can therefore be shorter than RewardClothes, or
        /// empty.
        /// </summary>
        public List<CostumeItem> GetRewardItems()
        {
            var rewards = new List<CostumeItem>();
            foreach (var id in RewardClothes)
            {
                var row = GameDB.CharacterPartsTable.IdMap.GetOrDefault(id);
                if (row == null)
                {
                    Debug.LogWarning("Parts not found... " + id);
                    continue;
                }

                var type = CostumeItemType.Unknown;
                if (row.PartKind == PartKind.Jacket)
                    type = CostumeItemType.Jacket;
                else if (row.PartKind == PartKind.Pants)
                    type = CostumeItemType.Pants;

                if (type == CostumeItemType.Unknown)
                {
                    Debug.LogWarning("Invalid costume parts... " + id);
                    continue;
                }

                rewards.Add(new CostumeItem(type, CharacterId, id));
            }

            return rewards;
        }

        protected override void Serialize(JsonWriter w)
        {
            w.Property("CharacterId", CharacterId);
            w.PropertyName("RewardClothes");
            w.StartArray();
            foreach (var clothId in RewardClothes)
                w.Value(clothId);
            w.End();
        }

        /// <summary>
        /// Reads fields in the order Serialize writes them. Each array element is appended to
        /// RewardClothes, which is not cleared first. r.Read moves to the next element before
        /// TryEndArray checks for the end.
        /// </summary>
        protected override void Deserialize(JsonReader r)
        {
            r.Property("CharacterId", out CharacterId);
            r.PropertyName("RewardClothes");
            r.StartArray();
            while (!r.TryEndArray())
            {
                RewardClothes.Add(r.Value as string);
                r.Read();
            }
        }
    }
}
