/*
 * Keeps one pooled bubble prefab under UIRoot/DialogCanvas, spawned hidden at setup and despawned
 * at cleanup. Show moves it, fills its Text child and activates it; Hide only deactivates it, so
 * the same instance is reused. Both expect setup to have succeeded, since they use tr without a
 * check.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// A speech bubble with a text at a world position, over the dialogs, until hidden.
    /// </summary>
    public class InfoBubble : ResettableEntity
    {
        private RectTransform tr;

        public bool IsVisible { get { return tr != null && tr.GetActiveSelf(); } }

        protected override bool OnSetup()
        {
            var go = PrefabPool.Spawn("UI/InfoBubble", "UIRoot/DialogCanvas", "InfoBubble");
            if (go == null)
                return false;
            tr = go.transform.RectTransform();
            tr.SetActive(false);
            return true;
        }

        protected override void OnCleanup()
        {
            if (tr != null)
                PrefabPool.Despawn(tr.gameObject);
            tr = null;
        }

        public void Show(Vector3 position, string text)
        {
            // Moving it to the last sibling draws it above the canvas's other children.
            tr.SetAsLastSibling();
            tr.position = position;
            tr.FindChildByPath<Text>("Text").SetText(text);
            tr.SetActive(true);
        }

        public void Hide()
        {
            tr.SetActive(false);
        }
    }
}
