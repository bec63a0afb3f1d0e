/*
 * Float rectangle stored as its four edges, with width and height derived from them.
 */
using System;

namespace Melvezo
{
    /// <summary>
    /// Float rectangle by its edges.
    /// </summary>
    [Serializable]
    public struct RectF
    {
        public float left;
        public float top;
        public float right;
        public float bottom;

        public RectF(float left, float top, float right, float bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        public float Width
        {
            get { return right - left; }
        }

        public float Height
        {
            // Positive only when bottom is greater than top; reversed edges give negative sizes,
            // as nothing checks their order.
            get { return bottom - top; }
        }
    }
}
