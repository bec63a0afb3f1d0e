// Stands in for the Unity engine (UI): lets pointers reach the graphics of its canvas while enabled.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
