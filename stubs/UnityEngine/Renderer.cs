// Stands in for the Unity engine: UnityEngine.Renderer.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Material material { get; set; }
        public Material sharedMaterial { get => material; set => material = value; }
        public Material[] materials { get => material == null ? new Material[0] : new[] { material }; set => material = value.Length > 0 ? value[0] : null; }
        /// <summary>
        /// These bounds are always zero-sized at the position, whereas Unity's enclose what the
        /// renderer draws.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }
}
