/*
 * A key-value store of ints, longs and strings in three separate dictionaries, with a timestamp.
 */
using System;
using System.Collections.Generic;

namespace MT.Common
{
    public class StashSolid
    {
        public Dictionary<string, int> IntKeys = new Dictionary<string, int>();
        public Dictionary<string, long> LongKeys = new Dictionary<string, long>();
        public Dictionary<string, string> StringKeys = new Dictionary<string, string>();
        public DateTime Timestamp;
    }
}
