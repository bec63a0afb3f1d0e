// Stands in for the Unity engine (UI): a drop-shadow effect on a graphic; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Shadow : UIBehaviour
    {
    }
}
