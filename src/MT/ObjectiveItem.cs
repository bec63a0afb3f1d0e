using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// A goal's slot on the stage HUD: its icon (where collected pieces fly to), the count left
    /// and the check shown when it is done.
    /// </summary>
    public class ObjectiveItem : MonoBehaviour
    {
        public Image Sprite;
        public Text CountText;
        public RectTransform Check;
        public string CollectingEffectName;
    }
}
