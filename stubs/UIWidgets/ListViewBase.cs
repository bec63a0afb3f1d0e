// Stand-in for New UI Widgets' ListViewBase: a list of item views under a container, with one selected item.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UIWidgets
{
    public abstract class ListViewBase : UIBehaviour
    {
        public Transform Container;

        /// <summary>
        /// Raised with the index and view of the item selected.
        /// </summary>
        public event Action<int, ListViewItem> OnSelect;

        public int SelectedIndex { get; private set; } = -1;

        public abstract int GetItemsCount();

        public virtual void Init()
        {
        }

        public virtual void Clear()
        {
        }

        public void Select(int index)
        {
            if (index < 0 || index >= GetItemsCount())
                return;
            SelectedIndex = index;
            OnSelect?.Invoke(index, FindView(index));
        }

        public void Deselect()
        {
            SelectedIndex = -1;
        }

        protected abstract ListViewItem FindView(int index);
    }
}
