// Stand-in for New UI Widgets' ListViewItem: the view of one item; a click selects it in its list.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIWidgets
{
    public class ListViewItem : UIBehaviour, IPointerClickHandler
    {
        public int Index = -1;

        internal ListViewBase Owner;

        public RectTransform RectTransform => transform as RectTransform;

        public virtual Graphic[] GraphicsForeground => new Graphic[0];

        /// <summary>
        /// Called when the view is hidden to be reused later.
        /// </summary>
        public virtual void MovedToCache()
        {
        }

        /// <summary>
        /// Called when scrolling hands the view another item (here every item keeps its own view, so never).
        /// </summary>
        public virtual void OnMovedByScroll()
        {
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (Owner != null)
                Owner.Select(Index);
        }
    }
}
