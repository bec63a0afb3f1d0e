/*
 * Returns vector copies with one component replaced, and compares Vector2 values with
 * Mathf.Approximately on each component.
 */
using UnityEngine;

namespace Melvezo
{
    public static class VectorExtMethod
    {
        public static Vector2 OverrideX(this Vector2 v, float x)
        {
            return new Vector2(x, v.y);
        }

        public static Vector2 OverrideY(this Vector2 v, float y)
        {
            return new Vector2(v.x, y);
        }

        public static Vector3 OverrideX(this Vector3 v, float x)
        {
            return new Vector3(x, v.y, v.z);
        }

        public static Vector3 OverrideY(this Vector3 v, float y)
        {
            return new Vector3(v.x, y, v.z);
        }

        public static bool Approximately(this Vector2 a, Vector2 b)
        {
            // Each component must be close on its own; no overall distance is measured.
            return Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y);
        }
    }
}
