/*
 * Logs the map's new position or zoom to the console whenever the shared OnlineMaps instance
 * raises the matching change event, with both handlers subscribed once at start.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// This example shows how to use the events OnChangePosition and OnChangeZoom.
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/ChangePositionAndZoomEventsExample")]
    public class ChangePositionAndZoomEventsExample : MonoBehaviour
    {
        private void OnChangePosition()
        {
            UnityEngine.Debug.Log((object)OnlineMaps.instance.position);
        }
        private void OnChangeZoom()
        {
            UnityEngine.Debug.Log((object)OnlineMaps.instance.zoom);
        }
        private void Start()
        {
            // Start runs once per component, so each handler is subscribed a single time.
            OnlineMaps.instance.OnChangePosition += new System.Action(OnChangePosition);
            OnlineMaps.instance.OnChangeZoom += new System.Action(OnChangeZoom);
        }
    }
}
