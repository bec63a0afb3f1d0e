/*
 * Holds costume data as plain collections: worn items per string key and item type, collected
 * items, seen items per string key, and a timestamp.
 */
using System;
using System.Collections.Generic;

namespace MT.Common
{
    public class CostumeSolid
    {
        public Dictionary<string, Dictionary<CostumeItemType, CostumeItem>> WearCostumes = new Dictionary<string, Dictionary<CostumeItemType, CostumeItem>>();
        public HashSet<CostumeItem> CollectCostumes = new HashSet<CostumeItem>();
        public Dictionary<string, HashSet<CostumeItem>> SeenCostumes = new Dictionary<string, HashSet<CostumeItem>>();
        public DateTime Timestamp;
    }
}
