// Stands in for the Unity engine (UI): the base of every EventSystems handler interface.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }
}
