/*
 * Geocodes the text typed into an input field and moves the map to the match. Search sends a
 * request, and its callback, OnGeocodeComplete, recenters and rezooms the map from the first
 * result and places or moves a single marker. Update calls Search when Enter is released while the
 * field has focus.
 */
using SylaRa.OnlineMapsDemos;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SylaRa.OnlineMapsDemos
{
    [AddComponentMenu("SylaRa/Online Maps/Demos/Search Panel")]
    public class SearchPanel : MonoBehaviour
    {
        public InputField inputField;
        private OnlineMapsMarker marker;

        public void Search()
        {
            if (!OnlineMapsKeyManager.GoogleMapsEnabled)
            {
                Debug.LogWarning("Please enter Map / Key Manager / Google Maps");
                return;
            }

            if (inputField == null) return;
            // Queries shorter than three characters send nothing; for example "NY" is ignored.
            if (inputField.text.Length < 3) return;
            string address = inputField.text;

            MapRequest request = new MapRequest(address, OnlineMapsKeyManager.GoogleMaps());
            request.ResultCallback += OnGeocodeComplete;
            request.StartGeocodeRequest();
        }

        private void OnGeocodeComplete(string response)
        {
            LocationNameResult[] results = MapRequest.ParseGeocodeStatusResults(response);
            if (results == null || results.Length == 0)
            {
                Debug.Log(response);
                return;
            }

            // Only the first geocode result is used, even when several are returned.
            LocationNameResult r = results[0];

            OnlineMaps.instance.position = r.coordinates;
            Vector2 positionAndZoom;
            int zoom;
            // Zoom is fitted to the result's northeast and southwest corners; only the zoom output
            // is applied here, and the position comes from r.coordinates above.
            MapGeometry.FitZoomToPoints(new[] { r.northeast, r.southwest }, out positionAndZoom, out zoom, default(Vector2));
            OnlineMaps.instance.zoom = zoom;

            // One marker is kept across searches, so repeated searches move and relabel it instead
            // of adding new ones.
            if (marker == null) marker = OnlineMapsMarkerManager.CreateItem(r.coordinates, r.name);
            else
            {
                marker.position = r.coordinates;
                marker.label = r.name;
            }
        }

        private void Update()
        {
            EventSystem es = EventSystem.current;
            if (Input.GetKeyUp(KeyCode.KeypadEnter) || Input.GetKeyUp(KeyCode.Return))
            {
                // Enter triggers a search only while the input field is the selected UI object.
                if (es.currentSelectedGameObject == inputField.gameObject) Search();
            }
        }
    }
}
