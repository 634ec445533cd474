/*
 * Creates a marker when the component starts, then each frame slides it back and forth along the
 * straight line between the map's top-left and bottom-right positions as captured at start, and
 * redraws the map after each move.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// This class shows how to move a marker on the map.
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/MoveMarkersExample")]
    public class MoveMarkersExample : MonoBehaviour
    {
        /// <summary>
        /// Seconds for one pass from one corner to the other.
        /// </summary>
        public float time = 10f;
        private float t = 0.5f;
        private int direction = 1;
        private OnlineMapsMarker marker;
        private Vector2 minPosition;
        private Vector2 maxPosition;

        private void Start()
        {
            OnlineMaps api = OnlineMaps.instance;
            marker = OnlineMapsMarkerManager.CreateItem(api.position);

            minPosition = api.topLeftPosition;
            maxPosition = api.bottomRightPosition;
        }

        private void Update()
        {
            t += Time.deltaTime / time * direction;
            if (t > 1)
            {
                // Reflects overshoot, e.g. t 1.02 becomes 0.98, then reverses.
                t = 2 - t;
                direction = -1;
            }
            else if (t < 0)
            {
                t *= -1;
                direction = 1;
            }
            marker.position = Vector2.Lerp(minPosition, maxPosition, t);
            OnlineMaps.instance.Redraw();
        }
    }
}
