// Stands in for the Unity engine: UnityEngine.Physics2D (rays against the colliders' boxes).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Physics2D
    {
        /// <summary>Hits of the enabled colliders along the ray, nearest first; a ray of zero direction tests its origin.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            var hits = new List<KeyValuePair<float, RaycastHit2D>>();
            var dir = direction.normalized;
            foreach (Collider2D c in Object.FindObjectsOfType(typeof(Collider2D)))
            {
                var b = c.bounds;
                if (dir == Vector2.zero)
                {
                    if (c.OverlapPoint(origin))
                        hits.Add(new KeyValuePair<float, RaycastHit2D>(0f, new RaycastHit2D { collider = c, point = origin }));
                    continue;
                }
                float tMin = 0f, tMax = distance;
                var hit = true;
                for (var i = 0; i < 2 && hit; i++)
                {
                    if (Mathf.Abs(dir[i]) < 1e-8f)
                    {
                        hit = origin[i] >= b.min[i] && origin[i] <= b.max[i];
                        continue;
                    }
                    var t1 = (b.min[i] - origin[i]) / dir[i];
                    var t2 = (b.max[i] - origin[i]) / dir[i];
                    tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
                    tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
                    hit = tMin <= tMax;
                }
                // For a circle or polygon collider, the hit point and order come from where the
                // ray enters its bounds box, unlike Unity, which uses the shape's own edge.
                if (hit)
                    hits.Add(new KeyValuePair<float, RaycastHit2D>(tMin, new RaycastHit2D { collider = c, point = origin + dir * tMin }));
            }
            return hits.OrderBy(h => h.Key).Select(h => h.Value).ToArray();
        }
    }
}
