// Stands in for the Unity engine (UI): a component that sets rects when the layout is rebuilt.
namespace UnityEngine.UI
{
    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }
}
