using System.Collections;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// A button that sits in a slot of an ExpandableMenuEntity group. The group shows, hides and
    /// places it; the slot asks the group to lay out again through RefreshVisibleCall.
    /// </summary>
    public abstract class MenuSlotEntity : MenuEntity
    {
        public class RefreshVisibleCall : MessageBase
        {
            public MenuSlotEntity Menu;
        }

        /// <summary>
        /// Where the group parks a slot it takes out of view.
        /// </summary>
        public RectTransform HideSlot { get; set; }

        public override MenuType MenuType { get { return MenuType.None; } }

        public abstract float GetPriority();
        public abstract bool IsDisplayable();

        public void RefreshVisible()
        {
            new RefreshVisibleCall { Menu = this }.Dispatch();
        }

        public void SetVisible(bool visible)
        {
            IsVisible = visible;
            RectTr.SetActive(visible);
        }

        public void SetEnable(bool enable)
        {
            Button.enabled = enable;
        }

        public void SetParent(Transform parent)
        {
            RectTr.SetParent(parent, false);
            RectTr.anchoredPosition = Vector2.zero;
        }

        protected override void Show()
        {
            RectTr.SetActive(true);
        }

        protected override void Hide()
        {
            RectTr.SetActive(false);
        }

        protected override IEnumerator ShowAnimation()
        {
            yield break;
        }

        protected override IEnumerator HideAnimation()
        {
            yield break;
        }
    }
}
