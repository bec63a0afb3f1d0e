/*
 * A Json.NET converter that writes a Vector3 as an object with x, y and z properties and reads it
 * back through a JObject.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Vector3 as {x, y, z}.
    /// </summary>
    public class Vector3JsonConverter : JsonConverter<Vector3>
    {
        public override void WriteJson(JsonWriter writer, Vector3 value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("x");
            writer.WriteValue(value.x);
            writer.WritePropertyName("y");
            writer.WriteValue(value.y);
            writer.WritePropertyName("z");
            writer.WriteValue(value.z);
            writer.WriteEndObject();
        }

        public override Vector3 ReadJson(JsonReader reader, System.Type objectType, Vector3 existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var o = JObject.Load(reader);
            // x, y and z must all be present and numeric, or the cast throws. A w or any other
            // extra property is skipped.
            return new Vector3((float)o["x"], (float)o["y"], (float)o["z"]);
        }
    }
}
