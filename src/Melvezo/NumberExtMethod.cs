using UnityEngine;

namespace Melvezo
{
    public static class NumberExtMethod
    {
        public static bool Approximately(this float a, float b)
        {
            return Mathf.Approximately(a, b);
        }

        /// <summary>
        /// The next index in 0..count-1, wrapping from the last to 0.
        /// </summary>
        public static int RotateInc(this int index, int count)
        {
            return (index + 1) % count;
        }

        /// <summary>
        /// The previous index in 0..count-1, wrapping from 0 to the last.
        /// </summary>
        public static int RotateDec(this int index, int count)
        {
            return (index - 1 + count) % count;
        }
    }
}
