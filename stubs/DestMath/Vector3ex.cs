// Stand-in for Dest.Math's Vector3ex (vector length).
using UnityEngine;

namespace Dest.Math
{
    public static class Vector3ex
    {
        public static float Length(this Vector3 vector)
        {
            return Mathf.Sqrt(vector.x * vector.x + vector.y * vector.y + vector.z * vector.z);
        }
    }
}
