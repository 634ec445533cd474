/*
 * A Unity component that sends map-service requests with the key field and logs the results. A map
 * click asks for a reverse lookup of the clicked coordinates, and the GUI buttons send the text in
 * the field as forward, suggestion, blend, grid or language requests. Each handler logs the raw
 * response, parses it and logs the parsed object wrapped as a JSON node. Forward results recenter
 * the map, and reverse results replace the text field.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// Demonstration of using the What3Words.
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/What3WordsExample")]
    public class What3WordsExample : MonoBehaviour
    {
        /// <summary>
        /// What3Words API Key.
        /// </summary>
        public string key;

        /// <summary>
        /// Query text shared by the GUI text field and the reverse-lookup handler.
        /// </summary>
        private string s = "";

        private void Start()
        {
            // Needs OnlineMapsControlBase.instance to exist when Start runs, or no clicks are
            // handled.
            OnlineMapsControlBase.instance.OnMapClick += OnMapClick;
        }

        private void OnMapClick()
        {
            // Clicked coordinates are converted to a double-precision vector before the request is
            // built.
            MapServiceRequest.BuildReverseGeocodeRequest(key, OnlineMapsVector2d.FromVectorFull(OnlineMapsControlBase.instance.GetCoords()), null, MapServiceRequest.DisplayMode.full2).ResultCallback += OnReverseComplete;
        }

        private void OnGUI()
        {
            // Assigning the result back keeps the user's edits across OnGUI calls.
            s = GUILayout.TextField(s, GUILayout.ExpandWidth(true));
            if (GUILayout.Button("Forward"))
            {
                MapServiceRequest.BuildForwardGeocodeRequest(key, s, null, MapServiceRequest.DisplayMode.full2).ResultCallback += OnForwardComplete;
            }
            if (GUILayout.Button("Suggestions"))
            {
                // Suggestions and blends are both biased toward the map's current center, and both
                // use OnSuggestionsComplete.
                MapServiceRequest.BuildAutoSuggestRequest(key, s, true, null, OnlineMapsVector2d.FromVectorFull(OnlineMaps.instance.position), null, null, MapServiceRequest.DisplayMode.full2).ResultCallback += OnSuggestionsComplete;
            }
            if (GUILayout.Button("Blends"))
            {
                MapServiceRequest.BuildBlendRequest(key, s, true, null, OnlineMapsVector2d.FromVectorFull(OnlineMaps.instance.position)).ResultCallback += OnSuggestionsComplete;
            }
            if (GUILayout.Button("Grid"))
            {
                // Grid request covers the map's currently visible bounds.
                MapServiceRequest.BuildGridBoundsRequest(key, OnlineMaps.instance.bounds).ResultCallback += OnGridComplete;
            }
            if (GUILayout.Button("Languages"))
            {
                MapServiceRequest.BuildLanguagesRequest(key).ResultCallback += OnLanguagesComplete;
            }
        }

        private void OnForwardComplete(string response)
        {
            Debug.Log(response);
            MapItem loc = MapServiceRequest.ParsePlaceBody(response);
            // Recenters the map on the parsed location.
            OnlineMaps.instance.position = OnlineMapsVector2d.ToVector2(loc.Position);
            Debug.Log(JsonReader.WrapNode(loc).ToString());
        }

        private void OnReverseComplete(string response)
        {
            Debug.Log(response);
            MapItem loc = MapServiceRequest.ParsePlaceBody(response);
            // Writing the name into s shows it in the text field on the next OnGUI pass.
            s = loc.Name;
            Debug.Log(JsonReader.WrapNode(loc).ToString());
        }

        private void OnSuggestionsComplete(string response)
        {
            Debug.Log(response);
            Debug.Log(JsonReader.WrapNode(MapServiceRequest.ParseRouteContent(response)).ToString());
        }

        private void OnGridComplete(string response)
        {
            Debug.Log(response);
            Debug.Log(JsonReader.WrapNode(MapServiceRequest.ParseElevationJson(response)).ToString());
        }

        private void OnLanguagesComplete(string response)
        {
            Debug.Log(response);
            Debug.Log(JsonReader.WrapNode(MapServiceRequest.ParseTileContent(response)).ToString());
        }
    }
}
