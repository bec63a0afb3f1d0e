namespace Melvezo
{
    /// <summary>
    /// Two keys of one type to a value; Add replaces an entry already there.
    /// </summary>
    public class Table<TKey, TValue> : Dictionary<TKey, TKey, TValue>
    {
        public new void Add(TKey key1, TKey key2, TValue value)
        {
            GetInner(key1)[key2] = value;
        }
    }
}
