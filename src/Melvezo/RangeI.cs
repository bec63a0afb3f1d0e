using System;

namespace Melvezo
{
    /// <summary>
    /// Integer range from Min to Max.
    /// </summary>
    [Serializable]
    public struct RangeI
    {
        public int Min;
        public int Max;

        public RangeI(int min, int max)
        {
            Min = min;
            Max = max;
        }
    }
}
