// Stand-in for Dest.Math's Util (list shuffle).
using System.Collections.Generic;

namespace Dest.Math
{
    public static class Util
    {
        /// <summary>
        /// Fisher-Yates shuffle in place, drawing from the engine's random source.
        /// </summary>
        public static void Shuffle<T>(IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }
    }
}
