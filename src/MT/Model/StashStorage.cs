/*
 * Holds loose integer, long and string values under string keys in static dictionaries, so any
 * code reads and writes the same data without an instance. The instance takes part only in saving
 * and loading: Serialize writes the three dictionaries as one JSON object, Deserialize assigns
 * them from it, and MakeDefault empties them. DateTime and TimeSpan values share LongKeys, so one
 * key holds only one of them.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using Newtonsoft.Json;

namespace MT.Model
{
    /// <summary>
    /// Key/value save (StashStorage.json). DateTime values are kept as ToBinary and TimeSpan values as
    /// ticks in LongKeys. Setters do not save; callers save the module.
    /// </summary>
    public class StashStorage : LocalJsonStorage
    {
        public static Dictionary<string, int> IntKeys = new Dictionary<string, int>();
        public static Dictionary<string, long> LongKeys = new Dictionary<string, long>();
        public static Dictionary<string, string> StringKeys = new Dictionary<string, string>();

        public StashStorage()
        {
            UseIndentedFormat = true;
        }

        public override string SavePath => "StashStorage.json";
        public override int SaveFormatVersion => 1;
        public override bool IOSBackupFlag => false;

        public static void SetInt(string key, int value)
        {
            IntKeys[key] = value;
        }

        /// <summary>
        /// A missing key gives defValue, which is 0 unless given.
        /// </summary>
        public static int GetInt(string key, int defValue = 0)
        {
            return IntKeys.GetOrDefault(key, defValue);
        }

        public static bool RemoveInt(string key)
        {
            return IntKeys.Remove(key);
        }

        public static void SetString(string key, string value)
        {
            StringKeys[key] = value;
        }

        public static string GetString(string key, string defValue = null)
        {
            return StringKeys.GetOrDefault(key, defValue);
        }

        public static bool RemoveString(string key)
        {
            return StringKeys.Remove(key);
        }

        public static void SetDateTime(string key, DateTime value)
        {
            // ToBinary keeps the Kind, so GetDateTime returns a local or UTC value as it was set.
            LongKeys[key] = value.ToBinary();
        }

        public static DateTime GetDateTime(string key, DateTime defValue)
        {
            long value;
            return LongKeys.TryGetValue(key, out value) ? DateTime.FromBinary(value) : defValue;
        }

        public static void SetTimeSpan(string key, TimeSpan value)
        {
            LongKeys[key] = value.Ticks;
        }

        public static TimeSpan GetTimeSpan(string key, TimeSpan defValue)
        {
            long value;
            return LongKeys.TryGetValue(key, out value) ? new TimeSpan(value) : defValue;
        }

        /// <summary>
        /// Removes a DateTime or a TimeSpan, since both live in LongKeys.
        /// </summary>
        public static bool RemoveTime(string key)
        {
            return LongKeys.Remove(key);
        }

        public override void MakeDefault()
        {
            base.MakeDefault();
            IntKeys.Clear();
            LongKeys.Clear();
            StringKeys.Clear();
        }

        protected override void Serialize(JsonWriter w)
        {
            w.StartObject();
            w.Property("IntKeys", IntKeys);
            w.Property("LongKeys", LongKeys);
            w.Property("StringKeys", StringKeys);
            w.End();
        }

        protected override void Deserialize(JsonReader r)
        {
            // A save of another format version is not read, and all keys are reset instead.
            if (LoadedFormatVersion != SaveFormatVersion)
            {
                MakeDefault();
                return;
            }

            r.StartObject();
            // The out reads assign the static fields, replacing the dictionary objects they held
            // before loading.
            r.Property("IntKeys", out IntKeys);
            r.Property("LongKeys", out LongKeys);
            r.Property("StringKeys", out StringKeys);
            r.EndObject();
        }
    }
}
