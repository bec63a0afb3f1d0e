namespace MT
{
    /// <summary>
    /// Helpers built only on the IItemEditor interface.
    /// </summary>
    public static class ItemEditorExtMethod
    {
        /// <summary>
        /// 아이템을 에디터에서 삭제하고, 주변 데이터의 포인터를 반환한다.<br/>
        /// 삭제된 아이템의 직전 데이터 아이템 포인터를 반환하며, 만약 직전 데이터가 INVALID한 경우 직후(다음)의 아이템 포인터를 반환한다.<br/>
        /// 둘 중 하나도 불가능한 경우 null을 리턴한다.
        /// </summary>
        public static IItemEditorPointer<TKey, TItem> RemoveItemAndGetNearPointer<TKey, TItem>(this IItemEditor<TKey, TItem> editor, IItemEditorPointer<TKey, TItem> pointer) where TItem : class
        {
            // The neighbour is found before removal, because after removal the pointer's key is
            // gone and its index is -1. It prefers the previous item and returns null if the item
            // was the only one.
            IItemEditorPointer<TKey, TItem> rp = pointer.PrevPointer() ?? pointer.NextPointer();
            editor.RemoveItem(pointer);
            return rp;
        }
    }
}
