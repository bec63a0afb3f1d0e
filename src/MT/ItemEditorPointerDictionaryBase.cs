/*
 * A cursor into an ItemEditorDictionaryBase that stores only a key. Its item and index are looked
 * up from the editor on each access, so it follows rail rebuilds and reports index -1 once its key
 * is gone. Prev and Next move this pointer, while PrevPointer and NextPointer return new ones. All
 * four use PrevKey and NextKey over the editor's rail order.
 */
using System;
using Melvezo;
using UnityEngine;

namespace MT
{
    public class ItemEditorPointerDictionaryBase<TKey, TItem> : IItemEditorPointer<TKey, TItem> where TItem : class
    {
        private ItemEditorDictionaryBase<TKey, TItem> editor;
        public ItemEditorPointerDictionaryBase(ItemEditorDictionaryBase<TKey, TItem> editor_, TKey key)
        {
            editor = editor_;
            Key = key;
        }
        /// <summary>
        /// False once the key is removed or the pointer belongs to another editor.
        /// </summary>
        public bool IsValid => Index != -1;
        public TKey Key { get; private set; }
        public TItem Item => editor.FindItem(Key);
        public int Index => editor.GetCurrentIndex(this);

        public bool Prev(bool wrap = false)
        {
            if (!PrevKey(out TKey newKey, wrap))
            {
                return false;
            }
            Key = newKey;
            return true;
        }

        public bool Next(bool wrap = false)
        {
            if (!NextKey(out TKey newKey, wrap))
            {
                return false;
            }
            Key = newKey;
            return true;
        }

        public IItemEditorPointer<TKey, TItem> PrevPointer(bool wrap = false) => PrevKey(out TKey newKey, wrap) ? new ItemEditorPointerDictionaryBase<TKey, TItem>(editor, newKey) : null;

        public IItemEditorPointer<TKey, TItem> NextPointer(bool wrap = false) => NextKey(out TKey newKey, wrap) ? new ItemEditorPointerDictionaryBase<TKey, TItem>(editor, newKey) : null;

        public bool IsFrom(IItemEditor<TKey, TItem> editor_) => editor == editor_;

        /// <summary>
        /// Checks only that the key exists in the editor; it does not check that this pointer comes
        /// from that editor.
        /// </summary>
        public bool Retarget(TKey key)
        {
            if (!editor.ContainsKey(key))
            {
                return false;
            }
            Key = key;
            return true;
        }

        private bool PrevKey(out TKey newKey, bool wrap = false)
        {
            newKey = default;
            int currentIndex = Index;
            if (currentIndex == -1)
            {
                return false;
            }
            // With wrap set, the neighbour comes from RotateDec over ItemCount and the move always
            // succeeds. Without it, position 0 has no previous item.
            if (wrap)
            {
                newKey = editor.IndexToKey(currentIndex.RotateDec(editor.ItemCount));
                return true;
            }
            if (currentIndex == 0)
            {
                return false;
            }
            newKey = editor.IndexToKey(currentIndex - 1);
            return true;
        }

        private bool NextKey(out TKey newKey, bool wrap = false)
        {
            newKey = default;
            int currentIndex = Index;
            if (currentIndex == -1)
            {
                return false;
            }
            if (wrap)
            {
                newKey = editor.IndexToKey(currentIndex.RotateInc(editor.ItemCount));
                return true;
            }
            // Without wrap, the last rail position has no next item.
            if (currentIndex == editor.ItemCount - 1)
            {
                return false;
            }
            newKey = editor.IndexToKey(currentIndex + 1);
            return true;
        }
    }
}
