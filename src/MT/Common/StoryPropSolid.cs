/*
 * Keeps a list of prop changes per string key, with a timestamp.
 */
using System;
using System.Collections.Generic;

namespace MT.Common
{
    public class StoryPropSolid
    {
        public Dictionary<string, List<PropChangeData>> PropChangeHistory = new Dictionary<string, List<PropChangeData>>();
        public DateTime Timestamp;
    }
}
