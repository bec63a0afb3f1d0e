// Stands in for the Unity engine: UnityEngine.WebCamDevice.
namespace UnityEngine
{
    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
    }
}
