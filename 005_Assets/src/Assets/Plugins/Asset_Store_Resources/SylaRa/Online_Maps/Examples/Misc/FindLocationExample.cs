using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/FindLocationExample")]
    public class FindLocationExample : MonoBehaviour
    {
        /// <summary>
        /// Google API key.
        /// </summary>
        public string googleAPIKey;

        /// <summary>
        /// Create a marker on the location that will be displayed on the request?
        /// </summary>
        public bool addMarker = true;

        /// <summary>
        /// Adjust the zoom of the map to fit the entire response geometry (i.e. query response will span the entire map)?
        /// </summary>
        public bool setZoom = true;

        /// <summary>
        /// Sets the position of the map on the result?
        /// </summary>
        public bool setPosition = true;

        /// <summary>
        /// Displays the response in the console?
        /// </summary>
        public bool logResponse = true;

        private void Start()
        {
            // An empty key only logs a warning; the request is still sent.
            if (string.IsNullOrEmpty(googleAPIKey)) Debug.LogWarning("Please specify Google API Key");

            // This simple example demonstrates how to get the center coordinates of the first occurrence of "Chicago".
            MapRequest find = new MapRequest("Chicago", googleAPIKey);
            find.StartGeocodeRequest();

            // Subscribe to the event to get the result.
            find.ResultCallback += OnGoogleFindComplete;
        }

        /// <summary>
        /// Found locations can be easily used to change the position of the map using OnlineMaps.position.
        /// The key is to retrieve the result from request completion and parse it.
        /// </summary>
        /// <param name="response">The response returned from the API.</param>
        private void OnGoogleFindComplete(string response)
        {
            if (logResponse) Debug.Log(response);
            Vector2 position = MapRequest.ParseGeometryLocation(response);
            // Vector2.zero means "nothing parsed", so a result at exactly 0,0 longitude/latitude
            // would also take the failure branch and change nothing.
            if (position != Vector2.zero)
            {
                // The label is fixed and does not come from the response.
                if (addMarker) OnlineMapsMarkerManager.CreateItem(position, "Chicago");

                if (setZoom)
                {
                    // Parse the response as XML
                    XmlElementWrapper xml = XmlElementWrapper.ParseXmlLogged(response);

                    // Find the bounds on the map where the query was executed
                    XmlElementWrapper geometry = xml.SelectValue("//geometry/viewport", null);

                    // With no viewport in the response, the zoom stays unchanged, but the position
                    // below is still applied.
                    if (!geometry.IsNotAttached)
                    {
                        // The north-east and south-west coordinates are what we need
                        XmlElementWrapper west = geometry["southwest"];
                        XmlElementWrapper east = geometry["northeast"];

                        // Each corner is read as a longitude/latitude pair, the same order
                        // ParseGeometryLocation gives the marker and map position.
                        Vector2 southWest = XmlElementWrapper.ReadLngLatVector(west);
                        Vector2 northEast = XmlElementWrapper.ReadLngLatVector(east);

                        // Now get the optimal zoom to show both coordinates
                        Vector2 center;
                        int newZoom;
                        // Only the zoom is applied; the computed center is not used, and the map
                        // is centered on the geocoded point instead.
                        MapGeometry.FitZoomToPoints(new[] { southWest, northEast }, out center, out newZoom, default(Vector2));

                        // Set it to the Online Map
                        OnlineMaps.instance.zoom = newZoom;
                    }
                }

                // Finally adjust the map position
                if (setPosition) OnlineMaps.instance.position = position;
            }
            else Debug.Log("Oops... Something is wrong.");
        }
    }
}
