/*
 * Setup must run before any other member, since SetColor, SetInteractable and the handlers all use
 * the spawned view and its button. Setup stores the item type and preset, spawns the prefab as the
 * parent's last child, hooks the click and starts unmarked. Cleanup unhooks the click, returns the
 * view to the pool and drops the receiver. Between the two, wardrobe ColorSelected messages toggle
 * the mark, and a tap sends Selected.
 */
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// A colour swatch of the customize tab: a preset, or the character's own colour when
    /// PresetItem is null. A tap sends Selected (to the Receiver, if any); the swatch shows itself
    /// chosen when the wardrobe names its preset.
    /// </summary>
    public class CustomizeColorItemView : ResettableEntity<RectTransform, CostumeItemType, ColorPresetItem>
    {
        public const string PREFAB = "Town/CustomizeColorItem";

        public class Selected : MessageBase
        {
            public CustomizeColorItemView View;
        }

        private GameObject view;
        private Button button;

        public CostumeItemType ItemType { get; private set; }
        public ColorPresetItem PresetItem { get; private set; }
        public object Receiver { get; set; }

        protected override bool OnSetup(RectTransform parent, CostumeItemType itemType, ColorPresetItem presetItem)
        {
            ItemType = itemType;
            PresetItem = presetItem;
            view = PrefabPool.Spawn(PREFAB, parent, "CustomizeColorItem");
            view.transform.SetAsLastSibling();
            button = view.GetComponent<Button>();
            button.onClick.AddListener(OnClick);
            SetSelected(false);
            // With no preset, the images keep the prefab's colours until SetColor is called.
            if (presetItem != null) SetColor(presetItem.Colors.ToArray());
            return true;
        }

        protected override void OnCleanup()
        {
            button.onClick.RemoveListener(OnClick);
            PrefabPool.Despawn(view);
            view = null;
            // Cleared so the next setup of this entity does not send to an old receiver.
            Receiver = null;
        }

        /// <summary>
        /// Shows the colours on the swatch's "Color1", "Color2"… images.
        /// </summary>
        public void SetColor(Color[] colors)
        {
            if (colors == null) return;
            for (var i = 0; i < colors.Length; i++)
            {
                // Images are numbered from 1, so colour 0 goes to "Color1". A colour with no
                // matching image is skipped: three colours on a swatch with only Color1 and Color2
                // drop the third.
                var image = view.transform.Find("Color" + (i + 1))?.GetComponent<Image>();
                if (image != null) image.color = colors[i];
            }
        }

        public void SetInteractable(bool interactable)
        {
            button.interactable = interactable;
        }

        [Handler]
        private void Handler(WardrobeCanvasController.ColorSelected msg)
        {
            // Messages for other item types are ignored. With a null PresetItem the name compares
            // as null, so the own-colour swatch is marked only when PresetName is null.
            if (msg.ItemType == ItemType) SetSelected(msg.PresetName == PresetItem?.Name);
        }

        private void SetSelected(bool selected)
        {
            var mark = view.transform.Find("Selected");
            if (mark != null) mark.gameObject.SetActive(selected);
        }

        private void OnClick()
        {
            var msg = new Selected { View = this };
            // With no receiver set, the message is dispatched without a target.
            if (Receiver != null) msg.DispatchTo(Receiver);
            else msg.Dispatch();
        }
    }
}
