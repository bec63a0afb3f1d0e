/*
 * Part of ColorOverride<T>: turns a hex colour string into a Unity Color, logging an error and
 * leaving white for any other input.
 */
using System.Globalization;
using UnityEngine;

namespace MT
{
    public abstract partial class ColorOverride<T>
    {
        /// <summary>
        /// Reads "RRGGBB" or "RRGGBBAA" in hex, with or without a leading '#'.
        /// </summary>
        private static bool ParseColor(string raw, out Color color)
        {
            color = Color.white;
            var hex = raw.Trim().TrimStart('#');
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                Debug.LogError("Can't read the colour " + raw);
                return false;
            }
            // Six digits get an opaque alpha byte: FF8000 becomes FF8000FF, read as r 1, g about
            // 0.5, b 0, a 1.
            if (hex.Length == 6) value = (value << 8) | 0xFF;
            color = new Color((value >> 24) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
            return true;
        }
    }
}
