/*
 * Puts one marker at the map origin and logs its label every frame while the pointer is over it.
 * Start hooks the roll-over and roll-out handlers, which set and clear a shared field that Update
 * reads.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/OnHoverExample")]
    public class OnHoverExample : MonoBehaviour
    {
        /// <summary>
        /// Null means nothing is hovered; roll-over sets it and roll-out clears it.
        /// </summary>
        private OnlineMapsMarkerBase hoveredMarker;

        private void OnMarkerRollOut(OnlineMapsMarkerBase marker)
        {
            hoveredMarker = null;
        }

        void Start()
        {
            OnlineMaps map = OnlineMaps.instance;
            OnlineMapsMarker marker = OnlineMapsMarkerManager.CreateItem(new Vector2(0, 0), "Marker");
            // Delegate.Combine appends this handler, so handlers already attached still run.
            marker.OnRollOver = (System.Action<OnlineMapsMarkerBase>)System.Delegate.Combine(marker.OnRollOver, new System.Action<OnlineMapsMarkerBase>(OnMarkerRollOver));
            marker.OnRollOut = (System.Action<OnlineMapsMarkerBase>)System.Delegate.Combine(marker.OnRollOut, new System.Action<OnlineMapsMarkerBase>(OnMarkerRollOut));
            map.position = new Vector2(0, 0);
        }

        private void OnMarkerRollOver(OnlineMapsMarkerBase marker)
        {
            hoveredMarker = marker;
        }

        void Update()
        {
            if (hoveredMarker != null)
            {
                // Logs every frame while hovered, not once per hover.
                Debug.Log(hoveredMarker.label);
            }
        }
    }
}
