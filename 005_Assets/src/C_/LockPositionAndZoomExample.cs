using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// Example of how to lock position and zoom in the map.
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/LockPositionAndZoomExample")]
    public class LockPositionAndZoomExample : MonoBehaviour
    {
        // Start is called on the frame when a script is enabled just before any of the Update methods are called the first time.
        void Start()
        {
            OnlineMaps.instance.zoomRange = new OnlineMapsRange(10, 15, 1, 20.999f); // Lock zoom range to 10-15
            OnlineMaps.instance.positionRange = new GeoBounds(33, -119, 34, -118, PivotAnchor.center); // Locked position to LA
            // Ranges are set first; 10 is the lowest zoom the range allows.
            OnlineMaps.instance.zoom = 10; // Set zoom to 10
            // Uses the centre of the locked bounds so the starting position lies inside the
            // allowed area.
            OnlineMaps.instance.position = OnlineMaps.instance.positionRange.Center; // Set position to center of locked range
        }
    }
}
