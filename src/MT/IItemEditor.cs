using System.Collections;
using System.Collections.Generic;

namespace MT
{
    public interface IItemEditorPointer<TKey, TItem> where TItem : class
    {
        /// <summary>
        /// Check IsValid before reading Key, Item or Index.
        /// </summary>
        bool IsValid { get; } // 이 포인터는 non-null입니다.
        TKey Key { get; } // 아이템의 주얼 ID입니다.
        TItem Item { get; } // 포인터가 아이템을 직접 가리킵니다.
        int Index { get; } // 아이템의 인덱스가 리스트에 포함되었을 경우 리턴합니다.

        bool Prev(bool wrap = false); // 자신이 포인터가 가리키는 아이템을 이전 아이템으로 바꿉니다.
        bool Next(bool wrap = false); // 자신이 포인터가 가리키는 아이템을 이후 아이템으로 바꿉니다.
        IItemEditorPointer<TKey, TItem> PrevPointer(bool wrap = false); // 포인터가 가리키는 이전 아이템을 가리키는 새로운 포인터를 만듭니다.
        IItemEditorPointer<TKey, TItem> NextPointer(bool wrap = false); // 포인터가 가리키는 이후 아이템을 가리키는 새로운 포인터를 만듭니다.

        bool IsFrom(IItemEditor<TKey, TItem> editor); // 이 포인터가 입력된 editor에서 생성한 것일 때 true를 리턴합니다.
        /// <summary>
        /// Lets a pointer keep following an item after its key changes, for example after SetKey.
        /// </summary>
        bool Retarget(TKey key); // 아이템이 변경될 경우 포인터가 따라갈 수 있도록 ID를 재설정합니다.
    }

    public interface IItemEditor<TKey, TItem> : IEnumerable<TItem> where TItem : class
    {
        int ItemCount { get; } // 편집기가 기억하고 있는 아이템의 개수입니다.
        bool UseSortedPointer { get; set; }
        bool UseAscendingSortedPointer { get; set; }

        TKey GetKey(TItem item); // 입력된 아이템의 주얼 ID를 리턴합니다.

        void SetKey(TItem item, TKey key); // 입력된 아이템의 주얼 ID를 재설정합니다.

        /// <summary>
        /// Keys are unique in one editor; adding an item whose key is already present returns false
        /// and does not replace it.
        /// </summary>
        bool AddItem(TItem item); // 입력된 아이템을 편집기에 등록합니다. 이미 같은 ID를 가진 편집기가 있을 경우 false를 리턴합니다.
        bool RemoveItem(TKey key); // 해당 ID를 가진 아이템을 편집기에서 삭제합니다. 해당 ID가 없을 경우 false를 리턴합니다.
        bool RemoveItem(TItem item); // 해당 아이템을 편집기에서 삭제합니다. 해당 아이템이 없을 경우 false를 리턴합니다.
        bool RemoveItem(IItemEditorPointer<TKey, TItem> pointer); // 포인터가 가리키는 아이템을 편집기에서 삭제합니다. 아이템을 삭제할 경우 true, 그렇지 않을 경우 false를 리턴합니다.

        /// <summary>
        /// 해당 ID를 가진 아이템을 리턴합니다. 해당 ID가 없을 경우 null을 리턴합니다.
        /// </summary>
        TItem FindItem(TKey key);

        /// <summary>
        /// 해당 ID를 가진 아이템이 있을 경우 true를 리턴합니다. 해당 ID가 없을 경우 false를 리턴합니다.
        /// </summary>
        bool ContainsKey(TKey key);

        /// <summary>
        /// 해당 아이템이 존재할 경우 true를 리턴합니다. 해당 아이템이 없을 경우 false를 리턴합니다.
        /// </summary>
        bool ContainsItem(TItem item);

        IItemEditorPointer<TKey, TItem> GetPointer(TKey key); // 해당 ID를 가진 아이템을 가리키는 포인터를 리턴합니다.
        IItemEditorPointer<TKey, TItem> GetPointer(TItem item); // 해당 아이템을 가리키는 포인터를 리턴합니다.
        IItemEditorPointer<TKey, TItem> GetBeginPointer(); // 아이템 리스트의 가장 앞쪽 아이템을 가리키는 IItemEditorPointer를 리턴합니다.
        /// <summary>
        /// The end pointer points past the last item, so it is not a valid item to read from.
        /// </summary>
        IItemEditorPointer<TKey, TItem> GetEndPointer(); // 아이템 리스트의 범위 바깥을 가리키는 IItemEditorPointer를 리턴합니다.

        TItem DuplicateItem(TKey key); // 해당 ID를 가진 아이템의 복제본을 만듭니다. 해당 ID가 없을 경우 null을 리턴합니다. (DuplicateItem == ApplyItem)
        TItem DuplicateItem(TItem item); // 해당 아이템의 복제본을 만듭니다. 해당 아이템이 없을 경우 null을 리턴합니다. (DuplicateItem == ApplyItem)
        TItem DuplicateItem(IItemEditorPointer<TKey, TItem> pointer); // 포인터가 가리키는 아이템의 복제본을 만듭니다. 해당 아이템이 없을 경우 null을 리턴합니다. (DuplicateItem == ApplyItem)

        /// <summary>
        /// The ApplyItem overloads overwrite an existing entry; a copy from DuplicateItem is edited
        /// and then passed back here.
        /// </summary>
        bool ApplyItem(TItem item); // 입력된 아이템을 찾아서 입력된 아이템으로 덮어씌우기를 시도합니다.
        bool ApplyItem(TKey key, TItem item); // 해당 ID를 가진 아이템을 입력된 아이템으로 덮어씌우기를 시도합니다.
        bool ApplyItem(IItemEditorPointer<TKey, TItem> pointer, TItem item); // 포인터가 가리키는 아이템을 입력된 아이템으로 덮어씌우기를 시도합니다.

        bool Verify(); // 모든 아이템을 순회하며 아이템의 오류 메시지가 없는지 확인합니다. (OnItemAfterLoad 내부에서 오류를 잡습니다.)

        /// <summary>
        /// Editor의 기존 데이터를 덮어 씌웁니다. Load 이전에 메모리에 없는 데이터는 다시 회수할 수 없습니다.
        /// </summary>
        bool Save();

        /// <summary>
        /// Save로 덮어지지 않은 데이터가 있을 경우 이전 Load 혹은 Save가 호출되었을 상황까지 되돌아갑니다.
        /// </summary>
        bool Load();
    }
}
