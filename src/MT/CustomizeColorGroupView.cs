/*
 * A pooled row of colour swatches. Setup spawns the row and records whether it is disabled.
 * AddColorItem, which needs the view Setup created, adds a swatch and makes it interactable only
 * if the row is enabled. Cleanup releases the swatches first and then returns the row to the pool.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// A row of colour swatches of one colour part; a disabled group can't be chosen from.
    /// </summary>
    public class CustomizeColorGroupView : ResettableEntity<RectTransform, bool>
    {
        public const string PREFAB = "Town/CustomizeColorGroup";

        private GameObject view;
        private bool disabled;
        private List<CustomizeColorItemView> items = new List<CustomizeColorItemView>();

        protected override bool OnSetup(RectTransform parent, bool groupDisabled)
        {
            disabled = groupDisabled;
            view = PrefabPool.Spawn(PREFAB, parent, "CustomizeColorGroup");
            view.transform.SetAsLastSibling();
            var group = view.GetComponent<CanvasGroup>();
            // A disabled row is drawn at half opacity as well as being non-interactable.
            if (group != null) group.alpha = disabled ? 0.5f : 1f;
            return true;
        }

        protected override void OnCleanup()
        {
            Smart.Cleanup(ref items);
            // A new list is created because Smart.Cleanup takes the field by reference, so later
            // AddColorItem calls still have a list.
            items = new List<CustomizeColorItemView>();
            PrefabPool.Despawn(view);
            view = null;
        }

        public CustomizeColorItemView AddColorItem(CostumeItemType itemType, ColorPresetItem presetItem)
        {
            var item = new CustomizeColorItemView();
            // Swatches go under the "Content" child when the prefab has one, and otherwise under
            // the row's own RectTransform.
            item.Setup(view.transform.Find("Content") as RectTransform ?? view.GetComponent<RectTransform>(), itemType, presetItem);
            item.SetInteractable(!disabled);
            items.Add(item);
            return item;
        }
    }
}
