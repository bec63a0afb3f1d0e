/*
 * A Json.NET converter that writes a Vector4 as an object with x, y, z and w properties and reads
 * it back through a JObject.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Vector4 as {x, y, z, w}.
    /// </summary>
    public class Vector4JsonConverter : JsonConverter<Vector4>
    {
        public override void WriteJson(JsonWriter writer, Vector4 value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("x");
            writer.WriteValue(value.x);
            writer.WritePropertyName("y");
            writer.WriteValue(value.y);
            writer.WritePropertyName("z");
            writer.WriteValue(value.z);
            writer.WritePropertyName("w");
            writer.WriteValue(value.w);
            writer.WriteEndObject();
        }

        public override Vector4 ReadJson(JsonReader reader, System.Type objectType, Vector4 existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var o = JObject.Load(reader);
            // JObject.Load requires an object token, so a JSON null or an array throws. It
            // consumes the whole object, and all four properties must be present.
            return new Vector4((float)o["x"], (float)o["y"], (float)o["z"], (float)o["w"]);
        }
    }
}
