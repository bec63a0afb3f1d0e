// Stands in for the Unity engine (UI): an outline effect on a graphic; nothing is drawn.
namespace UnityEngine.UI
{
    public class Outline : Shadow
    {
    }
}
