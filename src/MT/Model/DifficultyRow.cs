/*
 * One difficulty record with integer From and To values, filled by DifficultyTable.
 */
using System;
using Melvezo;

namespace MT.Model
{
    [Serializable]
    public class DifficultyRow
    {
        public string Id;
        public int From;
        public int To;
    }
}
