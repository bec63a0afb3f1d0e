// Stand-in for the publisher SDK's NPCSInfo (key/values handed to the help centre).
using System.Collections.Generic;

namespace NPA
{
    public class NPCSInfo
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public void AddOrUpdate(string key, string value)
        {
            Values[key] = value;
        }

        public void Clear()
        {
            Values.Clear();
        }
    }
}
