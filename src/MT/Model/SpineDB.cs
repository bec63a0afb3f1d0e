/*
 * Keeps an in-memory map from spine code to SpineRow, filled by Load from a JSON object whose keys
 * are the codes. The lookups read only that map, so they find nothing until Load has run.
 */
using System.Collections.Generic;
using Melvezo;
using Newtonsoft.Json;
using UnityEngine;

namespace MT.Model
{
    /// <summary>
    /// Spine rows by spine code, from Resources/Character/SpineDB.json.
    /// </summary>
    public static class SpineDB
    {
        public const string RESOURCE_PATH = "Character/SpineDB";

        static Dictionary<string, SpineRow> rows = new Dictionary<string, SpineRow>();

        public static void Load()
        {
            // Load replaces the whole map, so a second call leaves no old rows behind, and a
            // missing resource leaves the map empty.
            rows.Clear();
            var json = ResourcesEx.LoadText(RESOURCE_PATH);
            if (json == null)
            {
                Debug.LogError("SpineDB.Load(): Can't load " + RESOURCE_PATH);
                return;
            }
            foreach (var pair in JsonConvert.DeserializeObject<Dictionary<string, SpineRow>>(json))
            {
                // The code exists only as the JSON key, so it is copied into the row.
                pair.Value.Id = pair.Key;
                rows.Add(pair.Key, pair.Value);
            }
        }

        public static bool Exist(string spineCode)
        {
            // A null code counts as absent, since Dictionary lookups throw on a null key.
            return spineCode != null && rows.ContainsKey(spineCode);
        }

        public static SpineRow GetOrDefault(string spineCode)
        {
            return spineCode == null ? null : rows.GetOrDefault(spineCode);
        }

        public static SpineRow GetRow(string spineCode)
        {
            var row = GetOrDefault(spineCode);
            if (row == null) Debug.LogError("SpineDB.GetRow(): No spine " + spineCode);
            return row;
        }
    }
}
