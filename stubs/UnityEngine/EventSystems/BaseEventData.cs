// Stands in for the Unity engine (UI): data of an event sent through EventSystems.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }
}
