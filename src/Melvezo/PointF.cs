/*
 * Float point in the same axes as PointI, with conversion from a cell plus an offset, a tolerant
 * comparison and subtraction.
 */
using System;
using UnityEngine;

namespace Melvezo
{
    [Serializable]
    public struct PointF
    {
        public float x;
        public float y;

        public static readonly PointF Zero = new PointF(0f, 0f);

        public PointF(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// The cell's base corner moved by the offset, e.g. (3,4) + (0.5,0.5) is the cell centre.
        /// </summary>
        public static PointF FromBaseOffset(PointI pos, Vector2 baseOffset)
        {
            return new PointF(pos.x + baseOffset.x, pos.y + baseOffset.y);
        }

        public bool Approximately(PointF other)
        {
            // Each axis is compared with Mathf.Approximately, so both axes must be within float
            // tolerance.
            return Mathf.Approximately(x, other.x) && Mathf.Approximately(y, other.y);
        }

        public static PointF operator -(PointF a, PointF b)
        {
            return new PointF(a.x - b.x, a.y - b.y);
        }

        public override string ToString()
        {
            // Float formatting follows the current culture, so the decimal separator can differ.
            return "(" + x + ", " + y + ")";
        }
    }
}
