/*
 * Writes a PointF as a JSON object with x and y, and reads it back from one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Melvezo
{
    /// <summary>
    /// PointF as {x, y}.
    /// </summary>
    public class PointFJsonConverter : JsonConverter<PointF>
    {
        public override void WriteJson(JsonWriter writer, PointF value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("x");
            writer.WriteValue(value.x);
            writer.WritePropertyName("y");
            writer.WriteValue(value.y);
            writer.WriteEndObject();
        }

        public override PointF ReadJson(JsonReader reader, System.Type objectType, PointF existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Loading the whole object first lets x and y come in any order; other properties are
            // ignored.
            var o = JObject.Load(reader);
            return new PointF((float)o["x"], (float)o["y"]);
        }
    }
}
