// Stands in for the Unity engine: UnityEngine.Font.
namespace UnityEngine
{
    public sealed class Font : Object
    {
        public bool dynamic => true;
    }
}
