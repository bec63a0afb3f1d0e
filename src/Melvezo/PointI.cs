/*
 * Integer grid point with direction constants, neighbour properties, Manhattan distance,
 * arithmetic and value equality; PointIEqualityComparer and PointIJsonConverter work on its two
 * fields.
 */
using System;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Integer grid point; y grows downward, so Top is (0, -1).
    /// </summary>
    [Serializable]
    public struct PointI : IEquatable<PointI>
    {
        public int x;
        public int y;

        public static readonly PointI Zero = new PointI(0, 0);
        public static readonly PointI MinusOne = new PointI(-1, -1);
        public static readonly PointI Top = new PointI(0, -1);
        /// <summary>
        /// Up is the same value as Top, a step toward negative y.
        /// </summary>
        public static readonly PointI Up = Top;
        public static readonly PointI Bottom = new PointI(0, 1);
        public static readonly PointI Left = new PointI(-1, 0);
        public static readonly PointI Right = new PointI(1, 0);

        public PointI(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// The cell that holds the point (floor of each axis).
        /// </summary>
        public PointI(PointF p)
        {
            // Floor rounds toward negative infinity: (-0.5, 2.7) gives (-1, 2), where a plain cast
            // would give (0, 2).
            x = (int)Math.Floor(p.x);
            y = (int)Math.Floor(p.y);
        }

        public PointI NextTop { get { return new PointI(x, y - 1); } }
        public PointI NextBottom { get { return new PointI(x, y + 1); } }
        public PointI NextLeft { get { return new PointI(x - 1, y); } }
        public PointI NextRight { get { return new PointI(x + 1, y); } }
        /// <summary>
        /// The four diagonal neighbours, each one step away on both axes.
        /// </summary>
        public PointI NextLT { get { return new PointI(x - 1, y - 1); } }
        public PointI NextRT { get { return new PointI(x + 1, y - 1); } }
        public PointI NextRB { get { return new PointI(x + 1, y + 1); } }
        public PointI NextLB { get { return new PointI(x - 1, y + 1); } }

        public Vector2 ToVector2()
        {
            return new Vector2(x, y);
        }

        /// <summary>
        /// Manhattan distance.
        /// </summary>
        public int TaxiDistance(PointI other)
        {
            // Example: (1, 2) and (4, 0) give 3 + 2 = 5.
            return Math.Abs(x - other.x) + Math.Abs(y - other.y);
        }

        public static PointI operator +(PointI a, PointI b)
        {
            return new PointI(a.x + b.x, a.y + b.y);
        }

        public static PointI operator -(PointI a, PointI b)
        {
            return new PointI(a.x - b.x, a.y - b.y);
        }

        /// <summary>
        /// Scales both axes, e.g. Right * 3 is (3, 0).
        /// </summary>
        public static PointI operator *(PointI a, int n)
        {
            return new PointI(a.x * n, a.y * n);
        }

        public static bool operator ==(PointI a, PointI b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(PointI a, PointI b)
        {
            return a.x != b.x || a.y != b.y;
        }

        public bool Equals(PointI other)
        {
            // Same test as ==, so Equals and the operators always agree.
            return x == other.x && y == other.y;
        }

        public override bool Equals(object obj)
        {
            return obj is PointI && Equals((PointI)obj);
        }

        public override int GetHashCode()
        {
            // Multiplies x by 397 before the XOR, so (1, 0) and (0, 1) hash differently; the
            // product wraps on overflow in the default unchecked context.
            return (x * 397) ^ y;
        }

        public override string ToString()
        {
            // Integer formatting, e.g. "(3, -1)".
            return "(" + x + ", " + y + ")";
        }
    }
}
