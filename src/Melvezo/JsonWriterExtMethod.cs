/*
 * Writes storage JSON through a JsonWriter: the structural helpers pass straight to the writer,
 * while Value and Property hand values to one shared serializer made on first use by
 * MelvezoJsonSerializer.Create. JsonReaderExtMethod deserializes with this same Serializer, so
 * both directions share its settings. Each StartObject or StartArray must later be closed by End
 * or EndObject.
 */
using Newtonsoft.Json;

namespace Melvezo
{
    /// <summary>
    /// Short forms for writing storages. Values go through MelvezoJsonSerializer, so lists, sets
    /// and framework types are written as the settings there say.
    /// </summary>
    public static class JsonWriterExtMethod
    {
        /// <summary>
        /// Null until Serializer is first read.
        /// </summary>
        static JsonSerializer serializer;

        internal static JsonSerializer Serializer
        {
            get { return serializer ?? (serializer = MelvezoJsonSerializer.Create()); }
        }

        public static void StartObject(this JsonWriter w)
        {
            w.WriteStartObject();
        }

        public static void StartArray(this JsonWriter w)
        {
            w.WriteStartArray();
        }

        /// <summary>
        /// Closes the last object or array started.
        /// </summary>
        public static void End(this JsonWriter w)
        {
            w.WriteEnd();
        }

        public static void EndObject(this JsonWriter w)
        {
            w.WriteEndObject();
        }

        public static void PropertyName(this JsonWriter w, string name)
        {
            w.WritePropertyName(name);
        }

        public static void StartObjectProperty(this JsonWriter w, string name)
        {
            w.WritePropertyName(name);
            // The object is left open; the caller writes its properties and then closes it.
            w.WriteStartObject();
        }

        public static void StartArrayProperty(this JsonWriter w, string name)
        {
            w.WritePropertyName(name);
            w.WriteStartArray();
        }

        public static void Value<T>(this JsonWriter w, T value)
        {
            // Writes no property name, so it fits array items or follows PropertyName.
            Serializer.Serialize(w, value);
        }

        public static void Property<T>(this JsonWriter w, string name, T value)
        {
            w.WritePropertyName(name);
            Serializer.Serialize(w, value);
        }

        /// <summary>
        /// The enum's name.
        /// </summary>
        public static void PropertyEnum<T>(this JsonWriter w, string name, T value) where T : struct, System.Enum
        {
            w.WritePropertyName(name);
            // JsonReaderExtMethod.PropertyEnum reads this back with Enum.Parse, so renaming a
            // member makes saved values with the old name fail to load.
            w.WriteValue(value.ToString());
        }

        /// <summary>
        /// The enum's number.
        /// </summary>
        public static void PropertyEnumInt<T>(this JsonWriter w, string name, T value) where T : struct, System.Enum
        {
            w.WritePropertyName(name);
            // Widened to long so any underlying enum type fits; PropertyEnumInt reads a long and
            // maps it back with Enum.ToObject.
            w.WriteValue(System.Convert.ToInt64(value));
        }
    }
}
