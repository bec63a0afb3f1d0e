/*
 * Integer rectangle held as inclusive edges, built from a position and a size, with tests for
 * emptiness and containment.
 */
using System;

namespace Melvezo
{
    /// <summary>
    /// Integer rectangle. The fields are inclusive bounds; the properties Right and Bottom are
    /// exclusive (one past the last cell).
    /// </summary>
    [Serializable]
    public struct RectI
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public RectI(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        public static RectI FromPosSize(PointI pos, PointI size)
        {
            // Example: pos (2, 3) and size (4, 1) give left 2, top 3, right 5, bottom 3, so Right
            // is 6 and Bottom is 4; a zero size makes right less than left, which Empty reports.
            return new RectI(pos.x, pos.y, pos.x + size.x - 1, pos.y + size.y - 1);
        }

        public int Left { get { return left; } }
        public int Top { get { return top; } }
        public int Right { get { return right + 1; } }
        public int Bottom { get { return bottom + 1; } }

        public bool Empty
        {
            get { return right < left || bottom < top; }
        }

        public bool IsContained(PointI p)
        {
            // Inclusive on all four sides, matching the fields.
            return left <= p.x && p.x <= right && top <= p.y && p.y <= bottom;
        }
    }
}
