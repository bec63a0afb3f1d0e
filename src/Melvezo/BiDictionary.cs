using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// Two-way map; BiDictionaryJsonConverter reads and writes both directions by name.
    /// </summary>
    public class BiDictionary<T1, T2>
    {
        public Dictionary<T1, T2> FirstToSecond = new Dictionary<T1, T2>();
        public Dictionary<T2, T1> SecondToFirst = new Dictionary<T2, T1>();
    }
}
