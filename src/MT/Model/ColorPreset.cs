/*
 * Holds the editable color entries of one preset, loaded from the JSON text at Info.SavePath and
 * written back on Save. Loaded entries are reshaped to the preset's color count and alpha setting.
 * Change flags on the preset and on each entry decide whether Save writes anything.
 */
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using UnityEngine;

namespace MT.Model
{
    public class ColorPreset
    {
        public ColorPreset(ColorPresetInfo info)
        {
            Info = info;

            if (TryLoad())
                ValidateItems();

            Items = new ReadOnlyList<ColorPresetItem>(items);
        }

        public ColorPresetInfo Info { get; private set; }
        public bool IsChanged { get; private set; }
        public ReadOnlyList<ColorPresetItem> Items { get; private set; }

        [SerializeField]
        private List<ColorPresetItem> items = new List<ColorPresetItem>();

        /// <summary>
        /// Writes only when the list itself or some entry has changed. It then clears every flag
        /// and reloads ColorPresetDB.
        /// </summary>
        public void Save()
        {
            if (!IsChanged && items.All(item => !item.IsChanged))
                return;

            var savePath = UnityPath.ProjectToFullPath(Info.SavePath);
            JsonUtilityEx.SaveToJson(items, savePath, true);

            IsChanged = false;
            items.ForEach(item => item.IsChanged = false);

            ColorPresetDB.Reload();
        }

        public ColorPresetItem Add()
        {
            var newItem = ColorPresetItem.Create(Info.ColorLength, Info.UseAlpha);
            items.Add(newItem);

            IsChanged = true;

            return newItem;
        }

        public void Remove(int index)
        {
            items.RemoveAt(index);

            IsChanged = true;
        }

        /// <summary>
        /// Returns false when the text is null or empty; items then stays empty and ValidateItems
        /// is skipped.
        /// </summary>
        private bool TryLoad()
        {
            var raw = ResourcesEx.LoadText(Info.SavePath, null);
            if (!raw.IsNullOrEmpty())
            {
                JsonUtilityEx.FromJson(items, raw);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Each entry is forced to Info.UseAlpha, and any entry whose length differs is rebuilt
        /// with Info.ColorLength, keeping its first min(old, new) colors. For example, 5 stored
        /// colors with ColorLength 3 keeps colors 0 to 2. With 2 stored and a length of 4, both are
        /// copied and the other two keep the values Create gave them.
        /// </summary>
        private void ValidateItems()
        {
            for (int i = 0; i < items.Count; i++)
            {
                items[i].UseAlpha = Info.UseAlpha;

                if (items[i].Length != Info.ColorLength)
                {
                    var newItem = ColorPresetItem.Create(Info.ColorLength, Info.UseAlpha);

                    var minLen = Mathf.Min(items[i].Length, Info.ColorLength);
                    for (int j = 0; j < minLen; j++)
                        newItem.Set(j, items[i].Get(j));

                    items[i] = newItem;
                }
            }
        }
    }
}
