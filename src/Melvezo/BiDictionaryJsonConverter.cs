/*
 * Serializes a BiDictionary as a JSON object that holds its two direction maps, FirstToSecond and
 * SecondToFirst. It rebuilds the object by deserializing each map as a plain Dictionary and
 * writing it back through Reflection.Set. ReadJson expects exactly the layout WriteJson produces,
 * with FirstToSecond before SecondToFirst.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Melvezo
{
    public class BiDictionaryJsonConverter : JsonConverter
    {
        public BiDictionaryJsonConverter()
        {
        }

        public override bool CanConvert(Type type)
        {
            return type.IsGenericOf(typeof(BiDictionary<,>));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Both maps are read by member name, so the JSON mirrors the object's two dictionaries
            // rather than a single list of pairs.
            object firstToSecond = Reflection.Get(value, "FirstToSecond");
            object secondToFirst = Reflection.Get(value, "SecondToFirst");

            writer.WriteStartObject();
            {
                writer.WritePropertyName("FirstToSecond");
                serializer.Serialize(writer, firstToSecond);
                writer.WritePropertyName("SecondToFirst");
                serializer.Serialize(writer, secondToFirst);
            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            // objectType needs a parameterless constructor; both map members are overwritten by
            // the Set calls below.
            object value = Activator.CreateInstance(objectType);

            Type[] types = objectType.GetGenericArguments();
            Type type1 = types[0];
            Type type2 = types[1];

            {
                // The reader starts on the outer StartObject. Each pair of Read calls steps over a
                // property name onto that map's StartObject, and Deserialize leaves the reader on
                // the map's EndObject. A reordered or extra property therefore desynchronizes this
                // sequence.
                reader.Read(); // FirstToSecond
                reader.Read(); // StartObject
                object firstToSecond = serializer.Deserialize(reader,
                    typeof(Dictionary<,>).MakeGenericType(type1, type2));
                reader.Read(); // SecondToFirst
                reader.Read(); // StartObject
                object secondToFirst = serializer.Deserialize(reader,
                    typeof(Dictionary<,>).MakeGenericType(type2, type1));
                reader.Read(); // EndObject

                Reflection.Set(value, "FirstToSecond", firstToSecond);
                Reflection.Set(value, "SecondToFirst", secondToFirst);
            }

            return value;
        }
    }
}
