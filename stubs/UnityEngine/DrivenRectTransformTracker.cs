// Stands in for the Unity engine: UnityEngine.DrivenRectTransformTracker (editor bookkeeping; nothing to do).
namespace UnityEngine
{
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
        {
        }

        public void Clear()
        {
        }
    }
}
