/*
 * Loads a town map's JSON into an existing TownWorld and saves one back, using the same serializer
 * settings both ways. Load returns false and logs when the text is missing or unreadable. Because
 * it populates the given object rather than creating one, any field that the JSON leaves out keeps
 * the value already in townWorld.
 */
using System;
using System.IO;
using Melvezo;
using Newtonsoft.Json;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Reads and writes town maps as JSON. A path under a Resources folder
    /// ("Assets/MT/Resources/Town/Data/x.json") is read from the game's Resources; the editor
    /// writes files.
    /// </summary>
    public class TownStorage
    {
        private const string RESOURCES = "Resources/";

        public static bool Load(string path, TownWorld townWorld)
        {
            string json;
            var index = path.IndexOf(RESOURCES, StringComparison.Ordinal);
            if (index >= 0)
            {
                // For example, "Assets/MT/Resources/Town/Data/x.json" gives "Town/Data/x.json",
                // and removing the extension leaves "Town/Data/x" as the resource name.
                var resourcePath = path.Substring(index + RESOURCES.Length);
                json = ResourcesEx.LoadText(Path.ChangeExtension(resourcePath, null));
            }
            else
            {
                // A missing file gives null, which is reported below as not found.
                json = File.Exists(path) ? File.ReadAllText(path) : null;
            }

            if (json == null)
            {
                Debug.LogError("Town map not found: " + path);
                return false;
            }

            try
            {
                JsonConvert.PopulateObject(json, townWorld, MelvezoJsonSerializer.CreateSettings());
                return true;
            }
            catch (JsonException ex)
            {
                Debug.LogError("Town map " + path + " can't be read: " + ex.Message);
                return false;
            }
        }

        public static void Save(string path, TownWorld townWorld)
        {
            // Replaces any existing file at path.
            File.WriteAllText(path, JsonConvert.SerializeObject(townWorld, Formatting.Indented, MelvezoJsonSerializer.CreateSettings()));
        }
    }
}
