/*
 * Places a 3D marker at the map's centre in Start and subscribes OnMarkerDrag to its drag event.
 * On each drag, the map is shifted when the marker lies within a band along any edge of the view.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/DragMarkerAndTranslateMapExample")]
    public class DragMarkerAndTranslateMapExample : MonoBehaviour
    {
        public GameObject prefab;
        public float maxSpeed = 1;
        public float minSpeed;
        /// <summary>
        /// Band width as a fraction of the visible longitude and latitude span.
        /// </summary>
        public float edge = 0.1f;

        private void Start()
        {
            OnlineMapsMarker3DManager.CreateItem(OnlineMaps.instance.position, prefab).OnDrag += OnMarkerDrag;
        }

        private void OnMarkerDrag(OnlineMapsMarkerBase marker)
        {
            Vector2 topLeft = OnlineMaps.instance.topLeftPosition;
            Vector2 bottomRight = OnlineMaps.instance.bottomRightPosition;
            Vector2 posDiff = topLeft - bottomRight;
            // Gives the longitude span left to right; adding 360 handles a view that crosses the
            // antimeridian.
            posDiff.x *= -1;
            if (posDiff.x < 0) posDiff.x += 360;
            Vector2 change = posDiff * edge;
            Vector2 targetDiff1 = marker.position - topLeft;
            Vector2 targetDiff2 = marker.position - bottomRight;
            // After the sign flips, the components hold the inward distances from the left, top,
            // right and bottom edges.
            targetDiff1.y *= -1;
            targetDiff2.x *= -1;
            if (targetDiff1.x < 0) targetDiff1.x += 360;
            if (targetDiff2.x < 0) targetDiff2.x += 360;
            Vector2 増加 = new Vector2();
            // With a span of 10, edge 0.1, minSpeed 0, maxSpeed 1 and the marker 0.5 in from the
            // left, the factor is 0.5 and x changes by -0.25.
            if (targetDiff1.x < change.x) 増加.x = -targetDiff1.x * Mathf.Lerp(minSpeed, maxSpeed, 1 - targetDiff1.x / change.x);
            if (targetDiff1.y < change.y) 増加.y = targetDiff1.y * Mathf.Lerp(minSpeed, maxSpeed, 1 - targetDiff1.y / change.y);
            // The right and bottom checks run later, so they override the left and top ones.
            if (targetDiff2.x < change.x) 増加.x = targetDiff2.x * Mathf.Lerp(minSpeed, maxSpeed, 1 - targetDiff2.x / change.x);
            if (targetDiff2.y < change.y) 増加.y = -targetDiff2.y * Mathf.Lerp(minSpeed, maxSpeed, 1 - targetDiff2.y / change.y);
            if (増加 != Vector2.zero) OnlineMaps.instance.position += 増加;
        }
    }
}
