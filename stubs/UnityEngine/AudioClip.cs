// Stands in for the Unity engine: UnityEngine.AudioClip (silent).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length => 0f;
    }
}
