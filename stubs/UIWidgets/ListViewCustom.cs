// Stand-in for New UI Widgets' ListViewCustom: holds its items in DataSource and shows each in a view cloned from DefaultItem under the Container.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UIWidgets
{
    public class ListViewCustom<TComponent, TItem> : ListViewBase where TComponent : ListViewItem
    {
        public TComponent DefaultItem;
        public ScrollRect ScrollRect;

        [NonSerialized] protected List<TComponent> components = new List<TComponent>();
        [NonSerialized] private List<TComponent> cache = new List<TComponent>();
        [NonSerialized] private ObservableList<TItem> dataSource;
        [NonSerialized] private bool inited;

        public ObservableList<TItem> DataSource
        {
            get
            {
                Init();
                return dataSource;
            }
            set
            {
                Init();
                dataSource.OnChange -= UpdateView;
                dataSource = value;
                dataSource.OnChange += UpdateView;
                UpdateView();
            }
        }

        public EasyLayout Layout => Container != null ? Container.GetComponent<EasyLayout>() : null;

        public override void Init()
        {
            if (inited)
                return;
            inited = true;
            if (Container == null)
                Container = transform;
            if (DefaultItem != null)
                DefaultItem.gameObject.SetActive(false);
            dataSource = new ObservableList<TItem>();
            dataSource.OnChange += UpdateView;
        }

        public ScrollRect GetScrollRect()
        {
            return ScrollRect != null ? ScrollRect : GetComponentInParent<ScrollRect>();
        }

        public override int GetItemsCount()
        {
            return DataSource.Count;
        }

        /// <summary>
        /// The view showing the item at that index, or null.
        /// </summary>
        public TComponent GetItemComponent(int index)
        {
            return components.Find(c => c.Index == index);
        }

        public virtual int Add(TItem item)
        {
            DataSource.Add(item);
            return DataSource.Count - 1;
        }

        public virtual void Remove(int index)
        {
            DataSource.RemoveAt(index);
        }

        public override void Clear()
        {
            DataSource.Clear();
        }

        protected override ListViewItem FindView(int index)
        {
            return GetItemComponent(index);
        }

        /// <summary>
        /// One view per item, in order: views are taken from the cache or cloned from DefaultItem,
        /// and views left over go to the cache.
        /// </summary>
        private void UpdateView()
        {
            // Here every item gets an active view, including items off screen. With virtualization
            // on, the New UI Widgets list keeps views only for visible items.
            while (components.Count > dataSource.Count)
            {
                var view = components[components.Count - 1];
                components.RemoveAt(components.Count - 1);
                view.gameObject.SetActive(false);
                view.Index = -1;
                view.MovedToCache();
                cache.Add(view);
            }
            while (components.Count < dataSource.Count)
            {
                TComponent view;
                if (cache.Count > 0)
                {
                    view = cache[cache.Count - 1];
                    cache.RemoveAt(cache.Count - 1);
                }
                else
                {
                    view = Instantiate(DefaultItem, Container);
                    view.Owner = this;
                }
                view.gameObject.SetActive(true);
                view.transform.SetAsLastSibling();
                components.Add(view);
            }
            for (int i = 0; i < components.Count; i++)
            {
                var view = components[i];
                view.Index = i;
                if (view is IViewData<TItem> data)
                    data.SetData(dataSource[i]);
            }
            Layout?.UpdateLayout();
        }
    }
}
