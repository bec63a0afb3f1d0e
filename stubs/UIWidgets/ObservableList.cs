// Stand-in for New UI Widgets' ObservableList: a list that reports each change.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UIWidgets
{
    public class ObservableList<T> : IList<T>
    {
        private readonly List<T> items = new List<T>();

        public event Action OnChange;

        public int Count => items.Count;

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => items[index];
            set
            {
                items[index] = value;
                Changed();
            }
        }

        public void Add(T item)
        {
            items.Add(item);
            Changed();
        }

        public void Insert(int index, T item)
        {
            items.Insert(index, item);
            Changed();
        }

        public bool Remove(T item)
        {
            bool removed = items.Remove(item);
            if (removed)
                Changed();
            return removed;
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
            Changed();
        }

        /// <summary>
        /// Removes without reporting the change; the list view updates at the next change.
        /// </summary>
        public void RemoveAtNoCallback(int index)
        {
            items.RemoveAt(index);
        }

        public int RemoveAll(Predicate<T> match)
        {
            int count = items.RemoveAll(match);
            if (count > 0)
                Changed();
            return count;
        }

        public void Clear()
        {
            items.Clear();
            Changed();
        }

        public int FindIndex(Predicate<T> match) => items.FindIndex(match);
        public int IndexOf(T item) => items.IndexOf(item);
        public bool Contains(T item) => items.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

        /// <summary>
        /// Each change raises OnChange at once. There is no BeginUpdate/EndUpdate batching as in
        /// New UI Widgets.
        /// </summary>
        private void Changed()
        {
            OnChange?.Invoke();
        }
    }
}
