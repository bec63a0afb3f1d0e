/*
 * Draws a red wire rectangle in the editor at the RectTransform position, sized by its rect width
 * and height; the component is fetched once, then cached.
 */
using UnityEngine;

namespace MT
{
    public class ScreenBorderGizmo : MonoBehaviour
    {
        private RectTransform rectTr;
        private readonly Color rectColor = Color.red;

        private void OnDrawGizmos()
        {
            rectTr = rectTr ?? gameObject.GetComponent<RectTransform>();
            DrawRect();
        }

        private void DrawRect()
        {
            Gizmos.color = rectColor;
            var position = rectTr.position;
            var size = new Vector3(rectTr.rect.width, rectTr.rect.height, 0.0f);
            Gizmos.DrawWireCube(position, size);
        }
    }
}
