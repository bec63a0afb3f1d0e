// Stands in for the Unity engine: UnityEngine.RectTransformUtility (canvases are in screen pixels; a camera maps other objects).
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            var local = rect.InverseTransformPoint(ScreenToWorld(rect, screenPoint, cam));
            return rect.rect.Contains((Vector2)local);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // This always returns true here, whereas Unity returns false when the screen ray
            // misses the rectangle's plane.
            localPoint = rect.InverseTransformPoint(ScreenToWorld(rect, screenPoint, cam));
            return true;
        }

        static Vector3 ScreenToWorld(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            cam == null || rect.GetComponentInParent<Canvas>(true) != null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint);
    }
}
