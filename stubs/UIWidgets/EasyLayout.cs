// Stand-in for New UI Widgets' EasyLayout: stacks the active children of its object top to bottom.
using UnityEngine;

namespace UIWidgets
{
    public class EasyLayout : MonoBehaviour
    {
        public float Spacing;

        public void UpdateLayout()
        {
            float y = 0;
            foreach (Transform child in transform)
            {
                var rect = child as RectTransform;
                if (rect == null || !child.gameObject.activeSelf)
                    continue;
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -y);
                y += rect.sizeDelta.y * rect.localScale.y + Spacing;
            }
        }
    }
}
