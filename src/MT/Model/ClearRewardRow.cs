/*
 * Holds one clear-reward record, with chapter and episode numbers, a coin amount and item strings,
 * as ClearRewardTable fills it.
 */
using System;
using System.Collections.Generic;
using Melvezo;

namespace MT.Model
{
    [Serializable]
    public class ClearRewardRow
    {
        public string Id;
        public int ChapterNum;
        public int EpisodeNum;
        public int Coin;
        public List<string> Item;
    }
}
