/*
 * Stores a preset's name and colors for JSON, while UseAlpha and IsChanged are runtime flags left
 * out of it. Get and Set force alpha to 1 when alpha is off, and Set marks the item changed.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace MT.Model
{
    /// <summary>
    /// A named set of colors. Without alpha, every color reads as opaque.
    /// </summary>
    [Serializable]
    public class ColorPresetItem
    {
        public string Name = string.Empty;
        public List<Color> Colors = new List<Color>();

        [JsonIgnore] public bool UseAlpha;
        [JsonIgnore] public bool IsChanged;
        [JsonIgnore] public int Length => Colors.Count;

        public static ColorPresetItem Create(int length, bool useAlpha)
        {
            var item = new ColorPresetItem { UseAlpha = useAlpha, IsChanged = true };
            // New items start as all-white colors and count as changed.
            for (int i = 0; i < length; i++) item.Colors.Add(Color.white);
            return item;
        }

        public Color Get(int index)
        {
            var color = Colors[index];
            // Color is a struct, so this changes only the returned copy.
            if (!UseAlpha) color.a = 1f;
            return color;
        }

        public void Set(int index, Color color)
        {
            if (!UseAlpha) color.a = 1f;
            Colors[index] = color;
            IsChanged = true;
        }
    }
}
