// Stand-in for Dest.Math's Vector2ex (vector length).
using UnityEngine;

namespace Dest.Math
{
    public static class Vector2ex
    {
        public static float Length(this Vector2 vector)
        {
            return Mathf.Sqrt(vector.x * vector.x + vector.y * vector.y);
        }
    }
}
