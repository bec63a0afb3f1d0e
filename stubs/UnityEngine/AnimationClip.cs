// Stands in for the Unity engine: UnityEngine.AnimationClip.
namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
    }
}
