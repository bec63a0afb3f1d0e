// Stands in for the Unity engine (UI): a layout controller that drives its own RectTransform.
namespace UnityEngine.UI
{
    public interface ILayoutSelfController : ILayoutController
    {
    }
}
