/*
 * Wraps an externally owned Dictionary as an editable, navigable collection of items keyed by
 * KeySelector. PointerRail is a list of the values in dictionary order, or sorted by key, and
 * KeyToIndex maps each key back to its rail position. Both are rebuilt after each add, remove or
 * change of sort setting. Pointers hold only a key and ask this editor for their current index and
 * neighbouring keys, so they stay usable across rebuilds while their key exists. Subclasses supply
 * SetKey, Save and Load, and may override duplication and copying.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 주어진 Dictionary 레퍼런스를 기반으로, 아이템 편집 기능을 내장한 에디터이다.
    /// </summary>
    public abstract class ItemEditorDictionaryBase<TKey, TItem> : IItemEditor<TKey, TItem>, IEnumerable<TItem>, IEnumerable where TItem : class
    {
        /// <summary>
        /// SortedPointer(혹은 인덱스 탐색) 사용 여부
        /// </summary>
        private bool useSortedPointer = false;
        /// <summary>
        /// Sets the sort direction, which matters only while useSortedPointer is true.
        /// </summary>
        private bool useAscendingSortedPointer = true;

        /// <summary>
        /// 아이템 객체로부터 키를 추출하는 딜리게이트
        /// </summary>
        protected Func<TItem, TKey> KeySelector;
        /// <summary>
        /// 아이템 객체의 키를 수정한다.
        /// </summary>
        public abstract void SetKey(TItem item, TKey key);

        public abstract bool Save();

        public abstract bool Load();

        /// <summary>
        /// 아이템을 저장하기 위한 데이터 사전
        /// </summary>
        protected Dictionary<TKey, TItem> Items;
        /// <summary>
        /// Item 리스트
        /// 포인터는 이 리스트의 인덱스를 따라간다.
        /// </summary>
        protected List<TItem> PointerRail = new List<TItem>();
        /// <summary>
        /// 키 -> 인덱스 탐색을 위한 사전
        /// </summary>
        protected Dictionary<TKey, int> KeyToIndex = new Dictionary<TKey, int>();

        /// <summary>
        /// Reads the dictionary; this equals the rail length after each rebuild.
        /// </summary>
        public int ItemCount => Items.Count;

        /// <summary>
        /// Setting either flag rebuilds the rail immediately, even when the value is unchanged.
        /// </summary>
        public bool UseSortedPointer
        {
            get => useSortedPointer;
            set
            {
                useSortedPointer = value;
                RebuildPointerIndex();
            }
        }

        public bool UseAscendingSortedPointer
        {
            get => useAscendingSortedPointer;
            set
            {
                useAscendingSortedPointer = value;
                RebuildPointerIndex();
            }
        }

        /// <summary>
        /// Keeps a reference to the caller's dictionary rather than a copy. Changes made to it
        /// outside this editor reach the rail only at the next rebuild.
        /// </summary>
        protected ItemEditorDictionaryBase(Func<TItem, TKey> keySelector, Dictionary<TKey, TItem> items)
        {
            KeySelector = keySelector;
            Items = items;
            RebuildPointerIndex();
        }

        public TKey GetKey(TItem item) => item != null ? KeySelector(item) : default(TKey);

        /// <summary>
        /// Rejects items with a null key and keys already present; an existing entry is never
        /// replaced.
        /// </summary>
        public bool AddItem(TItem item)
        {
            if (!CheckedGetKey(item, out TKey key))
            {
                return false;
            }
            if (!Items.TryAdd(key, item))
            {
                return false;
            }
            RebuildPointerIndex();
            return true;
        }

        public bool RemoveItem(TKey key)
        {
            // A null key is rejected before reaching Dictionary.Remove, which throws on null.
            if (key == null)
            {
                return false;
            }
            return DoRemoveItem(key);
        }

        public bool RemoveItem(TItem item)
        {
            if (!CheckedGetKey(item, out TKey key))
            {
                return false;
            }
            return DoRemoveItem(key);
        }

        /// <summary>
        /// The pointer must come from this editor and its key must still be present.
        /// </summary>
        public bool RemoveItem(IItemEditorPointer<TKey, TItem> pointer)
        {
            if (!CheckPointer(pointer))
            {
                return false;
            }
            return DoRemoveItem(pointer.Key);
        }

        public TItem FindItem(TKey key) => CheckedGetItem(key, out TItem item) ? item : null;

        public bool ContainsKey(TKey key) => Items.ContainsKey(key);

        /// <summary>
        /// Returns true only if this exact instance is stored, not merely an item with the same
        /// key.
        /// </summary>
        public bool ContainsItem(TItem item)
        {
            if (!CheckedGetKey(item, out TKey key))
            {
                return false;
            }
            TItem findItem = Items.GetOrDefault(key);
            return ReferenceEquals(findItem, item);
        }

        public IItemEditorPointer<TKey, TItem> GetPointer(TKey key)
        {
            if (key == null)
            {
                return null;
            }
            return Items.ContainsKey(key) ? new ItemEditorPointerDictionaryBase<TKey, TItem>(this, key) : null;
        }

        public IItemEditorPointer<TKey, TItem> GetPointer(TItem item)
        {
            if (!CheckedGetKey(item, out TKey key))
            {
                return null;
            }
            return Items.ContainsKey(key) ? new ItemEditorPointerDictionaryBase<TKey, TItem>(this, key) : null;
        }

        /// <summary>
        /// Begin and End use rail positions 0 and Count-1, so they follow the sort setting.
        /// </summary>
        public IItemEditorPointer<TKey, TItem> GetBeginPointer() => Items.Count > 0 ? new ItemEditorPointerDictionaryBase<TKey, TItem>(this, IndexToKey(0)) : null;

        public IItemEditorPointer<TKey, TItem> GetEndPointer() => Items.Count > 0 ? new ItemEditorPointerDictionaryBase<TKey, TItem>(this, IndexToKey(Items.Count - 1)) : null;

        public TItem DuplicateItem(TKey key)
        {
            if (!CheckedGetItem(key, out TItem item))
            {
                return null;
            }
            return DuplicateItem(item);
        }

        /// <summary>
        /// Clones through Replicator; the copy is not added to the editor.
        /// </summary>
        public virtual TItem DuplicateItem(TItem item) => item != null ? Replicator.Clone(item) : null;

        public TItem DuplicateItem(IItemEditorPointer<TKey, TItem> pointer)
        {
            if (!CheckPointer(pointer))
            {
                return null;
            }
            return DuplicateItem(pointer.Item);
        }

        /// <summary>
        /// Finds the original by the item's own key and copies the values into it in place, so the
        /// dictionary and rail keep the same object.
        /// </summary>
        public bool ApplyItem(TItem item)
        {
            if (!CheckedGetKey(item, out TKey key))
            {
                return false;
            }
            TItem original = Items.GetOrDefault(key);
            if (original == null)
            {
                return false;
            }
            CopyItem(item, original);
            return true;
        }

        /// <summary>
        /// Copies values into the stored original and then restores the key. Applying an item keyed
        /// "B" to key "A" overwrites A's values, but the entry stays keyed "A".
        /// </summary>
        public bool ApplyItem(TKey key, TItem item)
        {
            if (!CheckedGetItem(key, out TItem original))
            {
                return false;
            }
            if (item == null)
            {
                return false;
            }
            CopyItem(item, original);
            SetKey(original, key);
            return true;
        }

        /// <summary>
        /// Same as the key overload, with the target found through a checked pointer.
        /// </summary>
        public bool ApplyItem(IItemEditorPointer<TKey, TItem> pointer, TItem item)
        {
            if (!CheckPointer(pointer))
            {
                return false;
            }
            if (item == null)
            {
                return false;
            }
            TKey key = pointer.Key;
            CopyItem(item, pointer.Item);
            SetKey(pointer.Item, key);
            return true;
        }

        /// <summary>
        /// Checks every entry rather than stopping at the first problem. It logs each null value
        /// and each entry whose KeySelector key differs from its dictionary key, and returns true
        /// only if none are found.
        /// </summary>
        public bool Verify()
        {
            bool res = true;
            foreach (var kv in Items)
            {
                TKey key = kv.Key;
                if (kv.Value == null)
                {
                    res = false;
                    Debug.LogError($"ItemEditorDictionaryBase.Verify(): No value at {key}");
                    continue;
                }
                TKey innerKey = KeySelector(kv.Value);
                if (!key.Equals(innerKey))
                {
                    Debug.LogError($"ItemEditorDictionaryBase.Verify(): Dictionary Key is different at Item Key: {key} =/= {innerKey}");
                    res = false;
                }
            }
            return res;
        }

        /// <summary>
        /// Enumeration follows rail order, which is key order when sorting is enabled.
        /// </summary>
        public List<TItem>.Enumerator GetEnumerator() => PointerRail.GetEnumerator();
        IEnumerator<TItem> IEnumerable<TItem>.GetEnumerator() => PointerRail.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Pointer의 IndexLoader 딜리게이트<br/>
        /// 인덱스 탐색을 위해 반드시 구현되어있어야 한다.<br/>
        /// SortedPointer(=UseSortedPointer)를 사용한다면 해당 멤버에서 수행될 것이다.
        /// </summary>
        public int GetCurrentIndex(IItemEditorPointer<TKey, TItem> pointer)
        {
            if (!CheckPointer(pointer))
            {
                return -1;
            }
            // CheckPointer has confirmed that the key is in Items, and KeyToIndex holds every key
            // from the last rebuild.
            return KeyToIndex[pointer.Key];
        }

        /// <summary>
        /// 포인터의 Key 로더 딜리게이트<br/>
        /// Key 방식 포인터 탐색을 위해 반드시 구현되어있어야 한다.
        /// </summary>
        public TKey IndexToKey(int index) => KeySelector(PointerRail[index]);

        /// <summary>
        /// 사전 데이터를 기반으로 Pointer 호출을 위한 PointerRail을 다시 빌드한다.
        /// </summary>
        protected void RebuildPointerIndex()
        {
            // A full rebuild refills the rail from the dictionary values, optionally sorts it,
            // then reindexes it.
            PointerRail.Clear();
            foreach (TItem item in Items.Values)
            {
                PointerRail.Add(item);
            }
            if (useSortedPointer)
            {
                PointerRail.SortByKey(KeySelector, useAscendingSortedPointer);
            }
            KeyToIndex.Clear();
            for (int i = 0; i < PointerRail.Count; i += 1)
            {
                TItem item = PointerRail[i];
                TKey key = KeySelector(item);
                // Indexes by the key KeySelector gives for each item, not by its dictionary key.
                // Verify reports any place where the two differ.
                KeyToIndex.Add(key, i);
            }
        }
        protected bool CheckedGetKey(TItem item, out TKey key)
        {
            key = default;
            if (item == null)
            {
                return false;
            }
            key = KeySelector(item);
            // A selector returning null counts as failure, and every key-based operation relies on
            // that.
            return key != null;
        }
        protected bool CheckedGetItem(TKey key, out TItem item)
        {
            item = null;
            if (key == null)
            {
                return false;
            }
            item = Items.GetOrDefault(key);
            return item != null;
        }
        /// <summary>
        /// IsFrom compares editor references, so a pointer from another editor fails even if the
        /// key exists here.
        /// </summary>
        protected bool CheckPointer(IItemEditorPointer<TKey, TItem> pointer) => pointer != null && Items.ContainsKey(pointer.Key) && pointer.IsFrom(this);
        private bool DoRemoveItem(TKey key)
        {
            // The rail is rebuilt only when something was actually removed.
            if (!Items.Remove(key))
            {
                return false;
            }
            RebuildPointerIndex();
            return true;
        }

        // Item Helper
        /// <summary>
        /// 아이템 변경 시 오리지널 값에 덮어 씌우기 위한 메서드
        /// </summary>
        protected virtual void CopyItem(TItem from, TItem to)
        {
            // Default copy goes through KeyItemReplicator; subclasses override it to change what
            // is copied.
            KeyItemReplicator.Copy(from, to);
        }
    }
}
