/*
 * Keeps at most one bubble alive through the static current. Show cleans up the previous bubble,
 * then sets up a new one. Setup spawns the pooled prefab under DialogCanvas and places and scales
 * it. It shows the frame for the chosen Style, mirrored for a right tip, and shows the optional
 * text. It then clones a hidden "Item" template once per reward. Cleanup destroys those clones,
 * returns the object to the pool and clears current. Any handled pointer-down runs Cleanup.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// A tooltip that lists rewards (one row per item: its kind and count) at a world position,
    /// over the dialogs; the next touch anywhere takes it away.
    /// </summary>
    public class RewardBubble : ResettableEntity<RewardBubble.Option>
    {
        /// <summary>
        /// Style names double as the names of the two frame children looked up in OnSetup.
        /// </summary>
        public enum Style { Upper, Side }
        public enum TipDir { Left, Right }

        public class Option
        {
            public List<ServerItem> RewardItems;
            public Style Style;
            public TipDir TipDir;
            public Vector3 Position;
            public float Scale = 1f;
            public string Text;
        }

        /// <summary>
        /// The visible bubble, or null; only its own OnCleanup clears it.
        /// </summary>
        private static RewardBubble current;
        private RectTransform tr;

        public static void Show(Option option)
        {
            if (current != null)
                current.Cleanup();
            current = new RewardBubble();
            // A failed setup, such as a prefab that does not spawn, leaves no current bubble.
            if (!current.Setup(option))
                current = null;
        }

        protected override bool OnSetup(Option option)
        {
            var go = PrefabPool.Spawn("UI/RewardBubble", "UIRoot/DialogCanvas", "RewardBubble");
            if (go == null)
                return false;
            tr = go.transform.RectTransform();
            // Moving it to the last sibling draws it above the other children of DialogCanvas.
            tr.SetAsLastSibling();
            tr.position = option.Position;
            tr.localScale = Vector3.one * option.Scale;
            var frame = tr.FindChildByPath<RectTransform>(option.Style.ToString());
            tr.FindChildByPath<RectTransform>(Style.Upper.ToString()).SetActive(option.Style == Style.Upper);
            tr.FindChildByPath<RectTransform>(Style.Side.ToString()).SetActive(option.Style == Style.Side);
            // An X scale of -1 mirrors the frame for a right-pointing tip; Left keeps the prefab's
            // orientation.
            frame.localScale = new Vector3(option.TipDir == TipDir.Left ? 1f : -1f, 1f, 1f);
            var text = tr.FindChildByPath<Text>("Text");
            text.SetActive(!string.IsNullOrEmpty(option.Text));
            text.SetText(option.Text ?? string.Empty);

            var list = tr.FindChildByPath<RectTransform>("Items");
            var template = list.FindChildByPath<RectTransform>("Item");
            // The template stays hidden and is never filled; each visible row is a clone. For
            // example, Type Gold with Count 3 reads "Gold x3".
            template.SetActive(false);
            // A null RewardItems list gives no rows.
            foreach (var item in option.RewardItems ?? new List<ServerItem>())
            {
                var row = Object.Instantiate(template, list);
                row.FindChildByPath<Text>("Text").SetText(item.Type + " x" + item.Count);
                row.SetActive(true);
            }
            return true;
        }

        protected override void OnCleanup()
        {
            if (tr != null)
            {
                // Clones are destroyed but the template named "Item" is kept. The pooled object is
                // reused, so the next Setup starts from the bare template instead of stacking
                // rows.
                foreach (var row in tr.FindChildByPath<RectTransform>("Items").FindChilds<RectTransform>())
                {
                    if (row.name != "Item")
                        Object.Destroy(row.gameObject);
                }
                PrefabPool.Despawn(tr.gameObject);
            }
            tr = null;
            // The check keeps an older bubble's cleanup from clearing a newer bubble.
            if (current == this)
                current = null;
        }

        [Handler]
        private void Handler(InputAssistant.PointerDown msg)
        {
            Cleanup();
        }
    }
}
