// Stands in for the Unity engine (UI): a handler of pointer events sent through EventSystems.
namespace UnityEngine.EventSystems
{
    public interface IScrollHandler : IEventSystemHandler
    {
        void OnScroll(PointerEventData eventData);
    }
}
