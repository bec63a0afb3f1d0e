// Stands in for the Unity engine (UI, TextMeshPro): the namespace is imported, nothing of it is called.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.MaskableGraphic
    {
    }
}
