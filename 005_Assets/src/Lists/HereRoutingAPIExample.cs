/*
 * Requests a public-transport route between two fixed coordinates using the appId and appCode
 * fields, then handles the reply later. Start only sends the request and registers OnComplete.
 * OnComplete logs the raw text, parses it, and draws each route's shape as a coloured polyline on
 * the map.
 */
using System.Linq;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/HereRoutingAPIExample")]
    public class HereRoutingAPIExample : MonoBehaviour
    {
        public string appId;
        public string appCode;

        private void Start()
        {
            const double fromLat = 55.90042;
            const double fromLng = 37.38589;
            const double toLat = 55.8635228;
            const double toLng = 37.6853002;
            string appId = this.appId;
            string appCode = this.appCode;
            // Each descriptor takes longitude first, then latitude, and the third value is left
            // null.
            MapUrlBuilder.FormattableBase[] waypoints = new MapUrlBuilder.PointDescriptor[]
            {
                new MapUrlBuilder.PointDescriptor(fromLng, fromLat, default(double?)),
                new MapUrlBuilder.PointDescriptor(toLng, toLat, default(double?))
            };
            LoadOperation request = MapUrlBuilder.CreateRouteWithCredentialsOnly(
                appId,
                appCode,
                waypoints,
                new MapUrlBuilder.LayerSpec
                {
                    Format = MapUrlBuilder.LayerSpec.SecondaryMode.publicTransport
                },
                new MapUrlBuilder.RequestOptions
                {
                    Suffix = "ru-ru",
                    Color = MapUrlBuilder.IdKind.text,
                    Category = MapUrlBuilder.FeatureKind.waypoints |
                               MapUrlBuilder.FeatureKind.summary |
                               MapUrlBuilder.FeatureKind.shape |
                               MapUrlBuilder.FeatureKind.legs,
                    Resolution = 3
                });
            // The handler is attached after the request is created, and it receives the raw
            // response string.
            request.ResultCallback += OnComplete;
        }

        private void OnComplete(string response)
        {
            Debug.Log(response);
            // A null result skips all drawing, so a failed parse only leaves the logged raw text.
            RoutingResponse result = MapUrlBuilder.ParseResponseNode(response);
            if (result != null)
            {
                Debug.Log(result.MetaInfo.Timestamp);
                // Colours are given to routes in the order they are drawn.
                Color[] colors = new Color[]
                {
                    Color.green, Color.red, Color.blue, Color.magenta
                };

                int i = 0;
                foreach (RoutingResponse.Route route in result.Routes)
                {
                    // A route with no shape is skipped and does not use up a colour, because i
                    // only increases when a line is built.
                    if (route.Shape != null)
                    {
                        // Each shape point becomes Vector2(x = longitude, y = latitude), with both
                        // values narrowed from double to float.
                        PolylineLayer line =
                            new PolylineLayer(route.Shape.Select(v => new Vector2((float) v.Longitude, (float) v.Latitude)).ToList(),
                                colors[i++]);
                        OnlineMapsDrawingElementManager.AddItem(line);
                    }
                }
            }
        }
    }
}
