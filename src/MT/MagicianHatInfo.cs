/*
 * Holds the summon groups for a magician hat and reads and writes them as a JSON object with a
 * single SummonGroups array. Each SummonGroup writes and reads its own entry.
 */
using Newtonsoft.Json;
using Melvezo;

namespace MT
{
    public class MagicianHatInfo
    {
        /// <summary>
        /// 마법사의 모자를 파괴시 소환할 소환그룹들의 리스트
        /// </summary>
        public System.Collections.Generic.List<SummonGroup> SummonGroups;

        public MagicianHatInfo()
        {
            SummonGroups = new System.Collections.Generic.List<SummonGroup>();
        }

        public void Serialize(JsonWriter w)
        {
            w.StartObject();

            w.StartArrayProperty("SummonGroups");
            foreach (var summonGroup in SummonGroups)
            {
                summonGroup.Serialize(w);
            }
            w.End();

            w.End();
        }

        /// <summary>
        /// Clears the list before reading, so a reused instance is replaced rather than extended.
        /// Elements are read until TryEndArray reports the end, so an empty array gives an empty
        /// list.
        /// </summary>
        public void Deserialize(JsonReader r)
        {
            r.StartObject();

            SummonGroups.Clear();
            r.PropertyName("SummonGroups");
            r.StartArray();

            while (r.TryEndArray() == false)
            {
                var elem = new SummonGroup();
                elem.Deserialize(r);
                SummonGroups.Add(elem);
            }

            r.EndObject();
        }
    }
}
