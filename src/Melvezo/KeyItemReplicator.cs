namespace Melvezo
{
    /// <summary>
    /// Writes an edited item's values over the original item, which keeps its place in its
    /// KeyItemDictionary and every reference to it.
    /// </summary>
    public static class KeyItemReplicator
    {
        public static void Copy<TItem>(TItem from, TItem to) where TItem : class
        {
            Replicator.CopyFields(from, to);
        }
    }
}
