using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// This example demonstrates how to make the marker draggable by long-press.
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/DragMarkerByLongPressExample")]
    public class DragMarkerByLongPressExample : MonoBehaviour
    {
        private void AddMarkers()
        {
            // Create a marker on centre map position.
            OnlineMapsMarkerManager.CreateItem(OnlineMaps.instance.position, "My Marker").OnLongPress += MarkerPressAndMove;
        }

        private void MarkerPressAndMove(OnlineMapsMarkerBase marker)
        {
            // A long press hands this marker to the control as the one being dragged.
            OnlineMapsControlBase.instance.dragMarker = marker;
            // Clear the map drag flag so the same press moves the marker rather than panning the
            // map.
            OnlineMapsControlBase.instance.isMapDrag = false;
        }

        private void Start()
        {
            AddMarkers();
        }
    }
}
