// Stand-in for UnityEngine.RectTransformUtility: screen points to and from a rectangle's local space (screen-space
// canvases: the rectangle's world position is in pixels).
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera camera, out Vector2 localPoint)
        {
            Vector3 p = rect.position;
            localPoint = new Vector2(screenPoint.x - p.x, screenPoint.y - p.y);
            return true;
        }

        public static Vector2 WorldToScreenPoint(Camera camera, Vector3 worldPoint)
        {
            if (camera == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 s = camera.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null)
            => ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
    }
}
