/*
 * Typed wrappers over PlayerPrefs for bools, strings and DateTimes, each stored under the caller's
 * key.
 */
using System;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Per-machine settings of the editor tools, kept in PlayerPrefs.
    /// </summary>
    public static class EditorLocalPrefsAccess
    {
        public static bool GetBool(string key, bool defaultValue = false)
        {
            // Stored as 1 or 0; any nonzero int read back counts as true.
            return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
        }

        public static void SetBool(string key, bool value)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }

        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        /// <summary>
        /// Stored as the text of DateTime.ToBinary.
        /// </summary>
        public static DateTime GetDateTime(string key, DateTime defaultValue)
        {
            long binary;
            // A missing key reads as empty text, which fails to parse, so a missing value and a
            // malformed value both give defaultValue.
            if (!long.TryParse(PlayerPrefs.GetString(key, ""), out binary)) return defaultValue;
            return DateTime.FromBinary(binary);
        }

        public static void SetDateTime(string key, DateTime value)
        {
            // ToBinary keeps the DateTime's Kind, so FromBinary restores local or UTC time as it
            // was saved.
            PlayerPrefs.SetString(key, value.ToBinary().ToString());
        }

        public static void DeleteKey(string key)
        {
            PlayerPrefs.DeleteKey(key);
        }
    }
}
