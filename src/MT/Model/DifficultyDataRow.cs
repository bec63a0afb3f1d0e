/*
 * One difficulty-data record as DifficultyDataTable fills it: a difficulty name, integer color and
 * bomb counts, and six float values Color1 to Color6.
 */
using System;
using Melvezo;

namespace MT.Model
{
    [Serializable]
    public class DifficultyDataRow
    {
        public string Id;
        public string Difficulty;
        public int ColorCount;
        public int BombLimit;
        public float Color1;
        public float Color2;
        public float Color3;
        public float Color4;
        public float Color5;
        public float Color6;
    }
}
