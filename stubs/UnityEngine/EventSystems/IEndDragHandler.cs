// Stands in for the Unity engine (UI): a handler of pointer events sent through EventSystems.
namespace UnityEngine.EventSystems
{
    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
