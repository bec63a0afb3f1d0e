namespace Melvezo
{
    public static class Number
    {
        /// <summary>
        /// Where value lies between min and max, as 0 at min and 1 at max (not clamped).
        /// </summary>
        public static float Proportion(float min, float value, float max)
        {
            return (value - min) / (max - min);
        }

        /// <summary>
        /// Maps value from inMin..inMax onto outMin..outMax linearly (not clamped).
        /// </summary>
        public static float Proportion(float inMin, float value, float inMax, float outMin, float outMax)
        {
            return outMin + (outMax - outMin) * Proportion(inMin, value, inMax);
        }
    }
}
