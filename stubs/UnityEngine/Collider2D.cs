// Stands in for the Unity engine: UnityEngine.Collider2D.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public Vector2 size { get; set; } = Vector2.one;

        /// <summary>The world box of the collider: offset and size scaled by the transform.</summary>
        public Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(offset), new Vector3(size.x * s.x, size.y * s.y));
            }
        }

        public bool OverlapPoint(Vector2 point) => bounds.Contains(new Vector3(point.x, point.y, bounds.center.z));
    }
}
