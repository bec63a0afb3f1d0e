/*
 * Serializes rewards by subtype. Serialize writes Type first and lets the subclass write the rest
 * of the same JSON object. Deserialize reads Type, builds the matching subclass through Create and
 * lets it read its own fields. Create accepts only Cloth and Cosmetic and throws
 * ArgumentOutOfRangeException for any other type.
 */
using System;
using Newtonsoft.Json;
using Melvezo;

namespace MT.Model
{
    [Serializable]
    public abstract class RewardInfo
    {
        public RewardType Type;

        public static RewardInfo Create(RewardType type)
        {
            RewardInfo instance;

            switch (type)
            {
                case RewardType.Cloth: instance = new ClothRewardInfo(); break;
                case RewardType.Cosmetic: instance = new CosmeticRewardInfo(); break;
                default: throw new ArgumentOutOfRangeException("type", type, null);
            }

            instance.Type = type;

            return instance;
        }

        public abstract RewardInfo Clone();
        protected abstract void Serialize(JsonWriter w);
        protected abstract void Deserialize(JsonReader r);

        public static void Serialize(JsonWriter w, RewardInfo rewardInfo)
        {
            w.StartObject();
            w.PropertyEnum("Type", rewardInfo.Type);
            rewardInfo.Serialize(w);
            w.EndObject();
        }

        public static void Deserialize(JsonReader r, out RewardInfo rewardInfo)
        {
            r.StartObject();

            RewardType rewardType;
            // Type is read right after the object opens, where Serialize writes it, because the
            // concrete class must exist before its fields are read.
            r.PropertyEnum("Type", out rewardType);

            rewardInfo = Create(rewardType);
            rewardInfo.Deserialize(r);

            r.EndObject();
        }
    }
}
