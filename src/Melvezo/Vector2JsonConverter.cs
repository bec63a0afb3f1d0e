/*
 * A Json.NET converter that writes a Vector2 as an object with x and y number properties and reads
 * it back through a JObject.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Vector2 as {x, y}.
    /// </summary>
    public class Vector2JsonConverter : JsonConverter<Vector2>
    {
        public override void WriteJson(JsonWriter writer, Vector2 value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("x");
            writer.WriteValue(value.x);
            writer.WritePropertyName("y");
            writer.WriteValue(value.y);
            writer.WriteEndObject();
        }

        public override Vector2 ReadJson(JsonReader reader, System.Type objectType, Vector2 existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var o = JObject.Load(reader);
            // A missing or null x or y makes the float cast throw rather than give 0. Extra
            // properties are ignored.
            return new Vector2((float)o["x"], (float)o["y"]);
        }
    }
}
