/*
 * Json.NET converter for every List2D<T>, reading and writing width, height and the cell list by
 * reflection on the instance. Writing reads the public Width, Height and RawList; reading builds a
 * new instance and sets the private width, height and rawList fields.
 */
using System;
using System.Collections;
using Newtonsoft.Json;

namespace Melvezo
{
    /// <summary>
    /// List2D as {Width, Height, Items}, Items being the cells row by row.
    /// </summary>
    public class List2DJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type type)
        {
            // Matches any closed List2D<T>, whatever the cell type.
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List2D<>);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("Width");
            writer.WriteValue(Reflection.Get(value, "Width"));
            writer.WritePropertyName("Height");
            writer.WriteValue(Reflection.Get(value, "Height"));
            writer.WritePropertyName("Items");
            serializer.Serialize(writer, Reflection.Get(value, "RawList"));
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null gives a null list.
            if (reader.TokenType == JsonToken.Null) return null;

            var list = Activator.CreateInstance(objectType);
            // The new instance's own RawList supplies the list type for Items and is kept when
            // Items is absent.
            var raw = (IList)Reflection.Get(list, "RawList");
            int width = 0, height = 0;
            // Moves from the opening brace to the first property name; the loop ends on the
            // closing brace.
            reader.Read();
            while (reader.TokenType == JsonToken.PropertyName)
            {
                var name = (string)reader.Value;
                reader.Read();
                // A missing Width or Height stays 0; properties may come in any order, and unknown
                // ones are skipped whole.
                if (name == "Width") width = Convert.ToInt32(reader.Value);
                else if (name == "Height") height = Convert.ToInt32(reader.Value);
                else if (name == "Items") raw = (IList)serializer.Deserialize(reader, raw.GetType());
                else reader.Skip();
                // Steps from the end of the value just read to the next property name or the
                // closing brace.
                reader.Read();
            }
            Reflection.Set(list, "width", width);
            Reflection.Set(list, "height", height);
            Reflection.Set(list, "rawList", raw);
            return list;
        }
    }
}
