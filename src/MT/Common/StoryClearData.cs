/*
 * Records a cleared story, its clear time, and lists of costume items keyed by string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MT.Common
{ 
    public class StoryClearData
    {
        public string StoryId;
        public DateTime ClearTime;
        public Dictionary<string, List<CostumeItem>> CharacterCostumes = new Dictionary<string, List<CostumeItem>>();
    }
}
