/*
 * Easing functions that map progress t to eased progress, plus a selector that turns an Equation
 * value into one of them as a Func<float, float>. The Out curves are built as 1 - In(1 - t). The
 * two-part curves scale their halves into 0..0.5 and 0.5..1, so every curve meets 0 at 0 and 1 at
 * 1.
 */
using System;

namespace Melvezo
{
    /// <summary>
    /// Easing curves over t in 0..1, returning 0 at 0 and 1 at 1.
    /// </summary>
    public static class Easing
    {
        public enum Equation
        {
            Linear,
            QuadIn,
            QuadOut,
            CubicIn,
            CubicOut,
            CubicOutIn,
            QuartOut,
            QuintIn,
            QuintOut,
            SineIn,
            SineOut,
            ExpoOut,
            CircIn,
            CircOut,
            CircInOut,
            BackIn,
            BackOut,
        }

        /// <summary>
        /// Sets how far BackIn dips below 0 and BackOut rises above 1 between the ends; for example
        /// BackIn(0.5) = 0.25 * (2.70158 * 0.5 - 1.70158) ≈ -0.088.
        /// </summary>
        private const float BACK = 1.70158f;

        public static Func<float, float> Select(Equation equation)
        {
            switch (equation)
            {
                case Equation.QuadIn: return QuadIn;
                case Equation.QuadOut: return QuadOut;
                case Equation.CubicIn: return CubicIn;
                case Equation.CubicOut: return CubicOut;
                case Equation.CubicOutIn: return CubicOutIn;
                case Equation.QuartOut: return QuartOut;
                case Equation.QuintIn: return QuintIn;
                case Equation.QuintOut: return QuintOut;
                case Equation.SineIn: return SineIn;
                case Equation.SineOut: return SineOut;
                case Equation.ExpoOut: return ExpoOut;
                case Equation.CircIn: return CircIn;
                case Equation.CircOut: return CircOut;
                case Equation.CircInOut: return CircInOut;
                case Equation.BackIn: return BackIn;
                case Equation.BackOut: return BackOut;
                // Linear and any value not listed above both fall through to Linear, so an
                // out-of-range Equation still gives a usable curve.
                default: return Linear;
            }
        }

        public static float Linear(float t)
        {
            return t;
        }

        public static float QuadIn(float t)
        {
            return t * t;
        }

        public static float QuadOut(float t)
        {
            // Mirrors QuadIn about the centre, so QuadOut(0.5) = 1 - 0.25 = 0.75.
            return 1f - QuadIn(1f - t);
        }

        public static float CubicIn(float t)
        {
            return t * t * t;
        }

        public static float CubicOut(float t)
        {
            return 1f - CubicIn(1f - t);
        }

        /// <summary>
        /// Eases out to the middle, then in to the end.
        /// </summary>
        public static float CubicOutIn(float t)
        {
            // Each half runs its curve over doubled time and halves the result: t = 0.25 gives
            // CubicOut(0.5) * 0.5 = 0.4375, and t = 0.75 gives 0.5 + CubicIn(0.5) * 0.5 = 0.5625.
            return t < 0.5f ? CubicOut(t * 2f) * 0.5f : 0.5f + CubicIn(t * 2f - 1f) * 0.5f;
        }

        public static float QuartOut(float t)
        {
            float u = 1f - t;
            return 1f - u * u * u * u;
        }

        public static float QuintIn(float t)
        {
            return t * t * t * t * t;
        }

        public static float QuintOut(float t)
        {
            return 1f - QuintIn(1f - t);
        }

        public static float SineIn(float t)
        {
            return 1f - (float)Math.Cos(t * Math.PI / 2);
        }

        public static float SineOut(float t)
        {
            return (float)Math.Sin(t * Math.PI / 2);
        }

        public static float ExpoOut(float t)
        {
            // Without this branch t = 1 would give 1 - 2^-10 ≈ 0.999, so the end is pinned to
            // exactly 1.
            return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
        }

        public static float CircIn(float t)
        {
            // Math.Max keeps the root's argument from going negative when t lies beyond 1, where
            // the root would give NaN; there the curve returns 1 instead.
            return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
        }

        public static float CircOut(float t)
        {
            return 1f - CircIn(1f - t);
        }

        public static float CircInOut(float t)
        {
            // Unlike CubicOutIn, this eases in over the first half and out over the second; t =
            // 0.25 gives CircIn(0.5) * 0.5 ≈ 0.067.
            return t < 0.5f ? CircIn(t * 2f) * 0.5f : 0.5f + CircOut(t * 2f - 1f) * 0.5f;
        }

        public static float BackIn(float t)
        {
            return t * t * ((BACK + 1f) * t - BACK);
        }

        public static float BackOut(float t)
        {
            return 1f - BackIn(1f - t);
        }
    }
}
