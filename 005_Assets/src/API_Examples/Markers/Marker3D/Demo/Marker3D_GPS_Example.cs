/*
 * Places a 3D marker at the device's GPS position, turns it with the compass heading, and scales
 * or hides it as the map zooms. Start creates the marker hidden and subscribes three handlers, but
 * returns before subscribing if the 3D control or location service is missing. The first location
 * update shows the marker; any later zoom change shows it only at zoom 5 to 9.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/Marker3D_GPS_Example")]
    public class Marker3D_GPS_Example : MonoBehaviour
    {
        public GameObject prefab;
        private OnlineMapsMarker3D marker;

        // Use this for initialization
        private void Start()
        {
            if (OnlineMapsControlBase3D.instance == null)
            {
                Debug.LogError("You must use the 3D control (Texture or Tileset).");
                return;
            }
            // Starts hidden so it does not appear at (0,0) before the first fix.
            marker = OnlineMapsMarker3DManager.CreateItem(Vector2.zero, prefab);
            marker.enabled = false;
            OnlineMapsLocationService locationService = OnlineMapsLocationService.instance;
            if (locationService == null)
            {
                Debug.LogError("Location Service not found.\nAdd Location Service Component (Component / SylaRa / Online Maps / Plugins / Location Service).");
                return;
            }
            locationService.OnLocationChanged += OnLocationChanged;
            locationService.OnCompassChanged += OnCompassChanged;
            OnlineMaps.instance.OnChangeZoom += OnChangeZoom;
        }

        private void OnLocationChanged(Vector2 position)
        {
            marker.position = position;
            if (!marker.enabled) marker.enabled = true;
        }

        private void OnCompassChanged(float heading)
        {
            Transform t = marker.transform;
            // Heading is read as a fraction of a full turn: 0.25 gives 90 degrees about Y.
            if (t != null) t.rotation = Quaternion.Euler(0f, heading * 360f, 0f);
        }

        private void OnChangeZoom()
        {
            int zoom = OnlineMaps.instance.zoom;
            if (zoom >= 5 && zoom < 10)
            {
                // Subtraction binds before the shift, so this is 10 / (2 << (zoom - 5)): zoom 5
                // gives 5, zoom 9 gives 0.3125.
                float scale = 10f / (2 << zoom - 5);
                Transform t = marker.transform;
                if (t != null) t.localScale = new Vector3(scale, scale, scale);
                marker.enabled = true;
            }
            else marker.enabled = false;
        }
    }
}
