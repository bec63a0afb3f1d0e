using System.Collections.Generic;
using Newtonsoft.Json;

namespace Melvezo
{
    /// <summary>
    /// Lists and dictionaries to and from JSON files.
    /// </summary>
    public static class JsonUtilityEx
    {
        /// <summary>
        /// The text escaped for use inside a JSON string, without the quotes.
        /// </summary>
        public static string Escape(string str)
        {
            if (str == null)
                return string.Empty;
            string quoted = JsonConvert.ToString(str);
            return quoted.Substring(1, quoted.Length - 2);
        }

        /// <summary>
        /// Adds the items of a JSON array to into.
        /// </summary>
        public static void FromJson<T>(List<T> into, string json)
        {
            var items = JsonConvert.DeserializeObject<List<T>>(json);
            if (items != null)
                into.AddRange(items);
        }

        /// <summary>
        /// Adds the entries of a JSON object to into, replacing entries of the same key.
        /// </summary>
        public static void FromJson<TKey, TValue>(Dictionary<TKey, TValue> into, string json)
        {
            var items = JsonConvert.DeserializeObject<Dictionary<TKey, TValue>>(json);
            if (items == null)
                return;
            foreach (var pair in items)
                into[pair.Key] = pair.Value;
        }

        public static void SaveToJson<T>(List<T> items, string path, bool prettyPrint)
        {
            FileEx.WriteAllText(path, JsonConvert.SerializeObject(items, prettyPrint ? Formatting.Indented : Formatting.None));
        }

        public static void SaveToJson<TKey, TValue>(Dictionary<TKey, TValue> items, string path, bool prettyPrint)
        {
            FileEx.WriteAllText(path, JsonConvert.SerializeObject(items, prettyPrint ? Formatting.Indented : Formatting.None));
        }
    }
}
