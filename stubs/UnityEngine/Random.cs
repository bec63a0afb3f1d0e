// Stands in for the Unity engine: UnityEngine.Random (seeded the same on every run).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random(0);

        /// <summary>
        /// The same seed gives a different sequence than Unity's, because the numbers here come
        /// from System.Random.
        /// </summary>
        public static void InitState(int seed) => rng = new System.Random(seed);

        /// <summary>Max is exclusive.</summary>
        public static int Range(int minInclusive, int maxExclusive) =>
            minInclusive >= maxExclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);

        /// <summary>Max is inclusive.</summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * value;

        public static float value => (float)(rng.Next(0, 16777217) / 16777216.0);

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    var v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f)
                        return v;
                }
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f)
                        return v;
                }
            }
        }
    }
}
