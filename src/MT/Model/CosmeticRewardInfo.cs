/*
 * Lists the cosmetic ids rewarded for a character and turns them into Cosmetic costume items. It
 * writes and reads them as JSON: CharacterId first, then a RewardCosmetics array.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using Newtonsoft.Json;

namespace MT.Model
{
    /// <summary>
    /// A reward of cosmetics (hair and accessory sets) for one character.
    /// </summary>
    public class CosmeticRewardInfo : RewardInfo
    {
        public string CharacterId;
        public List<string> RewardCosmetics = new List<string>();

        public override RewardInfo Clone()
        {
            // The list is copied, so changes to the clone's list leave this one alone.
            return new CosmeticRewardInfo()
            {
                Type = Type,
                CharacterId = CharacterId,
                RewardCosmetics = new List<string>(RewardCosmetics)
            };
        }

        public List<CostumeItem> GetRewardItems()
        {
            var rewards = new List<CostumeItem>();
            foreach (var id in RewardCosmetics)
                rewards.Add(new CostumeItem(CostumeItemType.Cosmetic, CharacterId, id));
            return rewards;
        }

        protected override void Serialize(JsonWriter w)
        {
            w.Property("CharacterId", CharacterId);
            w.PropertyName("RewardCosmetics");
            w.StartArray();
            foreach (var id in RewardCosmetics)
                w.Value(id);
            w.End();
        }

        protected override void Deserialize(JsonReader r)
        {
            r.Property("CharacterId", out CharacterId);
            r.PropertyName("RewardCosmetics");
            r.StartArray();
            // Each array value is added as read, and a value that is not a string is added as
            // null. Values are appended to whatever RewardCosmetics already holds.
            while (!r.TryEndArray())
            {
                RewardCosmetics.Add(r.Value as string);
                r.Read();
            }
        }
    }
}
