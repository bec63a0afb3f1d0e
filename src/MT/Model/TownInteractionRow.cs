/*
 * One town interaction: region, map, prop name and interaction type.
 */
using System;

namespace MT.Model
{
    [Serializable]
    public class TownInteractionRow
    {
        public string Id;
        public string RegionId;
        public string Map;
        public string PropName;
        public InteractionType InteractionType;
    }
}
