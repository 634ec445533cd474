/*
 * Sends a "food" place search around a fixed coordinate pair when the component starts, then drops
 * one marker per parsed result and moves the map to the center and zoom fitted to those markers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/FindPlacesExample")]
    public class FindPlacesExample : MonoBehaviour
    {
        public string apiKey;

        private void OnAutocompleteComplete(string json)
        {
            PlaceResult2[] results = PlacesSearch.ParsePlaces(json);
            // A null parse result is treated as a failure: the raw response is logged and no
            // markers are created.
            if (results == null)
            {
                Debug.Log("Error");
                Debug.Log(json);
                return;
            }
            List<OnlineMapsMarker> markers = new List<OnlineMapsMarker>();
            foreach (PlaceResult2 r in results)
            {
                Debug.Log(r.Name);
                Debug.Log(r.Location);
                OnlineMapsMarker marker = OnlineMapsMarkerManager.CreateItem(r.Location, r.Name);
                markers.Add(marker);
            }

            OnlineMapsMarkerBase[] marks = markers.ToArray();
            // Computes a center and zoom that cover every marker just created.
            MapGeometry.FitZoomToMarkers(marks, out Vector2 center, out int zoom, default(Vector2));
            OnlineMaps.instance.position = center;
            // Uses one zoom level closer than the fitted value.
            OnlineMaps.instance.zoom = zoom + 1;
        }

        private void Start()
        {
            PlacesSearch.MapQueryOptions p = new PlacesSearch.MapQueryOptions(151.19573974609375, -33.8670539855957, 5000);
            p.Extension = "food";
            // The apiKey field set in the Inspector is passed with the query, and the handler runs
            // when the request completes.
            PlacesSearch.CreateRankedSearch3(apiKey, p).OnComplete += OnAutocompleteComplete;
        }
    }
}
