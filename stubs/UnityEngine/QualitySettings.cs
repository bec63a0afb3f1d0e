// Stands in for the Unity engine: UnityEngine.QualitySettings.
namespace UnityEngine
{
    public sealed class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
