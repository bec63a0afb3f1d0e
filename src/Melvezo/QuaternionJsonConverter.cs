/*
 * Writes a Unity Quaternion as its four raw components and reads them back into one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Quaternion as {x, y, z, w}.
    /// </summary>
    public class QuaternionJsonConverter : JsonConverter<Quaternion>
    {
        public override void WriteJson(JsonWriter writer, Quaternion value, JsonSerializer serializer)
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
            // The components are stored as they are, not as Euler angles, so no angle conversion
            // is involved in either direction.
            writer.WriteEndObject();
        }

        public override Quaternion ReadJson(JsonReader reader, System.Type objectType, Quaternion existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var o = JObject.Load(reader);
            // No normalisation is applied; a quaternion read from JSON has exactly the stored
            // components.
            return new Quaternion((float)o["x"], (float)o["y"], (float)o["z"], (float)o["w"]);
        }
    }
}
