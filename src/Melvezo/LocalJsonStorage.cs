/*
 * Base for storages saved as one JSON file. Save wraps the subclass's Serialize output in a header
 * with a format version and a timestamp; Load reads that header back, then calls Deserialize and
 * then Validate. The header must come in the fixed order FormatVersion, Timestamp, Data, because
 * Load reads the properties in sequence.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// A storage written as JSON: {"FormatVersion", "Timestamp", "Data"}, Data being what
    /// Serialize writes. Deserialize sees the version read as LoadedFormatVersion.
    /// </summary>
    public abstract class LocalJsonStorage : LocalStorage
    {
        public bool UseIndentedFormat;
        public int LoadedFormatVersion { get; private set; }

        public abstract int SaveFormatVersion { get; }

        protected abstract void Serialize(JsonWriter w);
        protected abstract void Deserialize(JsonReader r);

        protected virtual void Validate()
        {
        }

        /// <summary>
        /// Writes a temporary file first, so a failed write leaves the old file whole.
        /// </summary>
        public override void Save()
        {
            var path = FullPath;
            var tempPath = path + ".tmp";
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            // Taken before writing so the file and the Timestamp property hold the same value.
            var timestamp = DateTime.Now;
            // The using block closes the writer before the copy, so the temporary file is complete
            // when it replaces the old one.
            using (var w = new JsonTextWriter(new StreamWriter(tempPath)))
            {
                w.Formatting = UseIndentedFormat ? Formatting.Indented : Formatting.None;
                w.StartObject();
                w.Property("FormatVersion", SaveFormatVersion);
                w.Property("Timestamp", timestamp.ToBinary());
                w.PropertyName("Data");
                Serialize(w);
                w.End();
            }
            File.Copy(tempPath, path, true);
            File.Delete(tempPath);
            // Timestamp changes only after the copy has succeeded.
            Timestamp = timestamp;

            if (!IOSBackupFlag) IOSDeviceEx.SetNoBackupFlag(path);
        }

        public override bool Load()
        {
            var path = FullPath;
            // A missing file returns false without logging.
            if (!File.Exists(path)) return false;

            try
            {
                // DateParseHandling.None keeps date-like strings in Data as plain strings rather
                // than turning them into DateTime values.
                using (var r = new JsonTextReader(new StreamReader(path)) { DateParseHandling = DateParseHandling.None })
                {
                    r.Read();
                    r.StartObject();
                    r.Property("FormatVersion", out int version);
                    r.PropertyFromLong("Timestamp", out DateTime timestamp);
                    r.PropertyName("Data");
                    // Set before Deserialize so the subclass can branch on the saved format
                    // version; these values stay set even if Deserialize then fails.
                    LoadedFormatVersion = version;
                    Timestamp = timestamp;
                    Deserialize(r);
                }
                // Validate runs only after Deserialize has finished and the reader is closed.
                Validate();
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException || ex is FormatException || ex is InvalidCastException || ex is ArgumentException)
            {
                // Only the listed exception types are turned into false; any other exception
                // propagates to the caller.
                Debug.LogError("LocalJsonStorage.Load(): Can't read " + path + ": " + ex.Message);
                return false;
            }
        }
    }
}
