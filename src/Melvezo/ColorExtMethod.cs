/*
 * Returns a copy of a colour with only its alpha replaced.
 */
using UnityEngine;

namespace Melvezo
{
    public static class ColorExtMethod
    {
        public static Color OverrideAlpha(this Color c, float alpha)
        {
            return new Color(c.r, c.g, c.b, alpha);
        }
    }
}
