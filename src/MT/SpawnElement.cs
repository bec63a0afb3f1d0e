using Melvezo;
using Newtonsoft.Json;

namespace MT
{
    /// <summary>
    /// One entry of a generator's SpawnInfo: a tile kind and its weight or step count.
    /// </summary>
    public class SpawnElement
    {
        public SpawnTile SpawnTile;
        public int Value;

        public SpawnElement()
        {
        }

        public SpawnElement(SpawnElement other)
        {
            SpawnTile = other.SpawnTile;
            Value = other.Value;
        }

        public void Serialize(JsonWriter w)
        {
            w.StartObject();
            w.Property("SpawnTile", SpawnTile.ToString());
            w.Property("Value", Value);
            w.End();
        }

        public void Deserialize(JsonReader r)
        {
            r.StartObject();
            r.PropertyEnum("SpawnTile", out SpawnTile);
            r.Property("Value", out Value);
            r.EndObject();
        }
    }
}
