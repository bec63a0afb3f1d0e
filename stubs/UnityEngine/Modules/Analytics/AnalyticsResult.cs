// Stands in for the Unity engine (Analytics): the answer of an analytics call.
namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
        InvalidData
    }
}
