/*
 * A pooled heading view for the wardrobe's customize tab, filled with an icon loaded from
 * Resources and a name. Setup spawns it; Cleanup returns it to the pool.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// A heading of the wardrobe's customize tab: an icon and a name.
    /// </summary>
    public class CustomizeCategoryView : ResettableEntity<RectTransform, string, string>
    {
        public const string PREFAB = "Town/CustomizeCategory";

        private GameObject view;

        protected override bool OnSetup(RectTransform parent, string iconPath, string categoryName)
        {
            view = PrefabPool.Spawn(PREFAB, parent, "CustomizeCategory");
            // Moved to the end, so headings appear in the order they are set up.
            view.transform.SetAsLastSibling();
            // The icon and text are both optional; a prefab without them still sets up
            // successfully.
            var icon = view.transform.Find("Icon")?.GetComponent<Image>();
            if (icon != null) icon.sprite = Resources.Load<Sprite>(iconPath);
            var text = view.GetComponentInChildren<Text>();
            if (text != null) text.text = categoryName;
            return true;
        }

        protected override void OnCleanup()
        {
            PrefabPool.Despawn(view);
            view = null;
        }
    }
}
