/*
 * Writes a RectF as a JSON object keyed by its four edge names, and reads it back from one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Melvezo
{
    /// <summary>
    /// RectF as {left, top, right, bottom}.
    /// </summary>
    public class RectFJsonConverter : JsonConverter<RectF>
    {
        public override void WriteJson(JsonWriter writer, RectF value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("left");
            writer.WriteValue(value.left);
            writer.WritePropertyName("top");
            writer.WriteValue(value.top);
            writer.WritePropertyName("right");
            writer.WriteValue(value.right);
            writer.WritePropertyName("bottom");
            writer.WriteValue(value.bottom);
            // Edges are written in the order left, top, right, bottom; reading does not depend on
            // that order.
            writer.WriteEndObject();
        }

        public override RectF ReadJson(JsonReader reader, System.Type objectType, RectF existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var o = JObject.Load(reader);
            // Width and height are not stored, because they follow from the edges.
            return new RectF((float)o["left"], (float)o["top"], (float)o["right"], (float)o["bottom"]);
        }
    }
}
