/*
 * Writes a PointI as a JSON object with integer x and y, and reads it back from one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Melvezo
{
    /// <summary>
    /// PointI as {x, y}.
    /// </summary>
    public class PointIJsonConverter : JsonConverter<PointI>
    {
        public override void WriteJson(JsonWriter writer, PointI value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("x");
            writer.WriteValue(value.x);
            writer.WritePropertyName("y");
            writer.WriteValue(value.y);
            writer.WriteEndObject();
        }

        public override PointI ReadJson(JsonReader reader, System.Type objectType, PointI existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var o = JObject.Load(reader);
            // Properties may come in any order because the whole object is loaded first; other
            // properties are ignored.
            return new PointI((int)o["x"], (int)o["y"]);
        }
    }
}
