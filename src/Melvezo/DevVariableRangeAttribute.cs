using System;

namespace Melvezo
{
    /// <summary>
    /// Bounds a numeric dev variable; an edited value is clamped to [Min, Max] and, with a Step
    /// above 0, rounded to a multiple of Step from Min.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DevVariableRangeAttribute : Attribute
    {
        public float Min { get; private set; }
        public float Max { get; private set; }
        public float Step { get; private set; }
        public string Format { get; private set; }

        public DevVariableRangeAttribute(float min, float max, float step, string format = null)
        {
            Min = min;
            Max = max;
            Step = step;
            Format = format;
        }

        public float Apply(float value)
        {
            if (Step > 0) value = Min + (float)Math.Round((value - Min) / Step) * Step;
            return Math.Max(Min, Math.Min(Max, value));
        }
    }
}
