/*
 * Boolean draws from UnityEngine.Random.
 */
namespace Melvezo
{
    public static class RandomEx
    {
        public static bool CoinToss()
        {
            // The int overload excludes the upper bound, so the draw is 0 or 1.
            return UnityEngine.Random.Range(0, 2) == 0;
        }

        /// <summary>
        /// True with probability p (0..1).
        /// </summary>
        public static bool Probability(float p)
        {
            // A p of 0 or less never passes; a p above 1 always does.
            return UnityEngine.Random.value < p;
        }
    }
}
