/*
 * Writes a RectI as a JSON object of its four edges, and reads it back from one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Melvezo
{
    /// <summary>
    /// RectI as {left, top, right, bottom}.
    /// </summary>
    public class RectIJsonConverter : JsonConverter<RectI>
    {
        public override void WriteJson(JsonWriter writer, RectI value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("left");
            // The inclusive fields are written, not the exclusive Right and Bottom properties, so
            // a round trip keeps the same cells.
            writer.WriteValue(value.left);
            writer.WritePropertyName("top");
            writer.WriteValue(value.top);
            writer.WritePropertyName("right");
            writer.WriteValue(value.right);
            writer.WritePropertyName("bottom");
            writer.WriteValue(value.bottom);
            writer.WriteEndObject();
        }

        public override RectI ReadJson(JsonReader reader, System.Type objectType, RectI existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var o = JObject.Load(reader);
            // Edges may come in any order; extra properties are ignored.
            return new RectI((int)o["left"], (int)o["top"], (int)o["right"], (int)o["bottom"]);
        }
    }
}
