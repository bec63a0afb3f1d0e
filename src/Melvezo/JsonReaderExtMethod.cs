using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Melvezo
{
    /// <summary>
    /// Reads storages in the order they were written. The reader always stands on the next token
    /// not yet taken (LocalJsonStorage reads the first one), so r.Value shows it and r.Read()
    /// takes it.
    /// </summary>
    public static class JsonReaderExtMethod
    {
        public static void StartObject(this JsonReader r)
        {
            Take(r, JsonToken.StartObject);
        }

        /// <summary>
        /// Skips the properties left unread, then takes the end of the object.
        /// </summary>
        public static void EndObject(this JsonReader r)
        {
            while (r.TokenType == JsonToken.PropertyName)
            {
                r.Read();
                r.Skip();
                r.Read();
            }
            Take(r, JsonToken.EndObject);
        }

        public static void StartArray(this JsonReader r)
        {
            Take(r, JsonToken.StartArray);
        }

        /// <summary>
        /// True, having taken it, when the array ends here.
        /// </summary>
        public static bool TryEndArray(this JsonReader r)
        {
            if (r.TokenType != JsonToken.EndArray) return false;
            r.Read();
            return true;
        }

        public static void PropertyName(this JsonReader r, string name)
        {
            if (!r.TryPropertyName(name)) throw new JsonReaderException($"Expected property {name} at {r.Path}, found {r.TokenType} {r.Value}");
        }

        public static bool TryPropertyName(this JsonReader r, string name)
        {
            if (r.TokenType != JsonToken.PropertyName || (string)r.Value != name) return false;
            r.Read();
            return true;
        }

        public static void Object<T>(this JsonReader r, out T value)
        {
            value = JsonWriterExtMethod.Serializer.Deserialize<T>(r);
            r.Read();
        }

        public static void Property<T>(this JsonReader r, string name, out T value)
        {
            r.PropertyName(name);
            r.Object(out value);
        }

        public static bool TryProperty<T>(this JsonReader r, string name, out T value, T defaultValue)
        {
            if (!r.TryPropertyName(name))
            {
                value = defaultValue;
                return false;
            }
            r.Object(out value);
            return true;
        }

        /// <summary>
        /// Adds the array's items to into.
        /// </summary>
        public static void Property<T>(this JsonReader r, string name, ICollection<T> into)
        {
            r.PropertyName(name);
            ReadItems(r, into);
        }

        public static bool TryProperty<T>(this JsonReader r, string name, ICollection<T> into)
        {
            if (!r.TryPropertyName(name)) return false;
            ReadItems(r, into);
            return true;
        }

        /// <summary>
        /// An array of objects, each read by readItem from inside the object, put into into by the
        /// Key of the pair it returns.
        /// </summary>
        public static bool TryProperty<TKey, TValue>(this JsonReader r, string name, Dictionary<TKey, TValue> into, Func<Pair<TKey, TValue>, Pair<TKey, TValue>> readItem)
        {
            if (!r.TryPropertyName(name)) return false;
            r.StartArray();
            while (!r.TryEndArray())
            {
                r.StartObject();
                var pair = readItem(new Pair<TKey, TValue>());
                r.EndObject();
                into[pair.Key] = pair.Value;
            }
            return true;
        }

        public static void PropertyEnum<T>(this JsonReader r, string name, out T value) where T : struct, Enum
        {
            r.Property(name, out string text);
            value = (T)Enum.Parse(typeof(T), text);
        }

        public static void PropertyEnumInt<T>(this JsonReader r, string name, out T value) where T : struct, Enum
        {
            r.Property(name, out long number);
            value = (T)Enum.ToObject(typeof(T), number);
        }

        public static bool TryPropertyEnumInt<T>(this JsonReader r, string name, out T value, T defaultValue) where T : struct, Enum
        {
            if (!r.TryPropertyName(name))
            {
                value = defaultValue;
                return false;
            }
            r.Object(out long number);
            value = (T)Enum.ToObject(typeof(T), number);
            return true;
        }

        /// <summary>
        /// A DateTime written with ToBinary.
        /// </summary>
        public static void PropertyFromLong(this JsonReader r, string name, out DateTime value)
        {
            r.Property(name, out long binary);
            value = DateTime.FromBinary(binary);
        }

        /// <summary>
        /// A TimeSpan written as its Ticks.
        /// </summary>
        public static void PropertyFromLong(this JsonReader r, string name, out TimeSpan value)
        {
            r.Property(name, out long ticks);
            value = new TimeSpan(ticks);
        }

        public static bool TryPropertyFromLong(this JsonReader r, string name, out DateTime value, DateTime defaultValue)
        {
            value = defaultValue;
            if (!r.TryProperty(name, out long binary, 0L)) return false;
            value = DateTime.FromBinary(binary);
            return true;
        }

        public static bool TryPropertyFromLong(this JsonReader r, string name, out TimeSpan value, TimeSpan defaultValue)
        {
            value = defaultValue;
            if (!r.TryProperty(name, out long ticks, 0L)) return false;
            value = new TimeSpan(ticks);
            return true;
        }

        /// <summary>
        /// Skips a property no longer read, when it is there.
        /// </summary>
        public static void DropProperty(this JsonReader r, string name)
        {
            if (!r.TryPropertyName(name)) return;
            r.Skip();
            r.Read();
        }

        static void ReadItems<T>(JsonReader r, ICollection<T> into)
        {
            r.StartArray();
            while (!r.TryEndArray())
            {
                r.Object(out T item);
                into.Add(item);
            }
        }

        static void Take(JsonReader r, JsonToken token)
        {
            if (r.TokenType != token) throw new JsonReaderException($"Expected {token} at {r.Path}, found {r.TokenType}");
            r.Read();
        }
    }
}
