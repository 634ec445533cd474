using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/MoveMarkerOnRouteExample")]
    public class MoveMarkerOnRouteExample : MonoBehaviour
    {
        /// <summary>
        /// Google API Key
        /// </summary>
        public string googleAPIKey;

        /// <summary>
        /// From place
        /// </summary>
        public string fromPlace = "Los Angeles";

        /// <summary>
        /// To place
        /// </summary>
        public string toPlace = "Hollywood";

        /// <summary>
        /// Is need to focus on the marker
        /// </summary>
        public bool lookToMarker = false;

        /// <summary>
        /// Movement speed
        /// </summary>
        public float speed = 60;

        /// <summary>
        /// Is need to control the rotation of a marker so that he "looked" the next point.
        /// </summary>
        public bool orientMarkerOnNextPoint = false;

        private OnlineMapsMarker marker;
        private OnlineMapsVector2d[] positions;

        private int positionIndex = -1;
        private double pct;

        // Move a marker along a route.
        void Update()
        {
            // -1 means no route is loaded yet or the route has finished; it also keeps Update from
            // reading positions before OnComplete assigns them.
            if (positionIndex == -1) return;

            OnlineMapsVector2d p1 = positions[positionIndex];
            // positionIndex is kept below positions.Length - 1, so the next point always exists
            // while moving.
            OnlineMapsVector2d p2 = positions[positionIndex + 1];

            // Calculate the distance between points.
            MapGeometry.GeoDistanceParts(p1.x, p1.y, p2.x, p2.y, out var dx, out var dy);
            // Calculate the movement time.
            double dt = Math.Sqrt(dx * dx + dy * dy) / speed * 3600;

            // Calculate, how many percent the marker must passage for a time Time.deltaTime (from the last frame).
            pct += Time.deltaTime / dt;

            // pct is the fraction of the current segment covered. It grows by deltaTime over the
            // segment time, e.g. a 60-second segment gains 0.5 after 30 seconds.
            OnlineMapsVector2d pos;

            if (pct < 1)
            {
                // If the marker has not passed from a point 100%, we find the intermediate location.
                pos = OnlineMapsVector2d.LerpClamped01(p1, p2, pct);
                marker.SetPosition(pos.x, pos.y);
                // A bearing of 90 gives 1.25 - 0.25 = 1.0; a bearing of 0 gives 1.25.
                if (orientMarkerOnNextPoint) marker.rotation = 1.25f - MapGeometry.Bearing(OnlineMapsVector2d.ToVector2(p1), OnlineMapsVector2d.ToVector2(p2)) / 360;
            }
            else
            {
                // Else store the final point of movement.
                pos = p2;
                marker.SetPosition(pos.x, pos.y);

                // Goto next node.
                positionIndex += 1;
                // Any overshoot past 1 is dropped, so the next segment starts exactly at its first
                // point.
                pct = 0;

                // If the marker has passed all points, the route finishes.
                if (positionIndex >= positions.Length - 1)
                {
                    Debug.Log("Finish");
                    // Setting the index back to -1 stops Update from moving the marker.
                    positionIndex = -1;
                }
                else if (orientMarkerOnNextPoint) marker.rotation = 1.25f - MapGeometry.Bearing(OnlineMapsVector2d.ToVector2(p2), OnlineMapsVector2d.ToVector2(positions[positionIndex + 1])) / 360;
            }
            if (lookToMarker) OnlineMaps.instance.SetPosition(pos.x, pos.y);
            OnlineMaps.instance.Redraw();
        }

        // Start is called on the frame when a script is enabled just before any of the Update methods is called the first time.
        void Start()
        {
            // Warn if the Google API key is not specified
            if (string.IsNullOrEmpty(googleAPIKey)) Debug.LogWarning("Please specify Google API Key");

            // Create a directions request, because we want to get a route between the places.
            MapRequest2 api = new MapRequest2(googleAPIKey, fromPlace, toPlace);
            api.ResultCallback += OnComplete;
            api.BuildDirectionsUrl();
        }

        void OnComplete(string res)
        {
            Debug.Log("OnComplete");

            DirectionsResponse response = MapRequest2.TryWrapPlain(res);
            // Covers both an unparsed response and a response with no routes; the raw text is
            // logged to show why.
            if (response == null || response.routes.Length == 0)
            {
                Debug.Log("Something wrong");
                Debug.Log(res);
                return;
            }

            DirectionsResponse.DirectionsRoute route = response.routes[0];

            List<DirectionsResponse.RouteStep> keypoints = route.legs.SelectMany(l => l.steps).ToList();

            // Create a marker at the start point of a route.
            marker = OnlineMapsMarkerManager.CreateItem(OnlineMapsVector2d.ToVector2(keypoints[0].startLocation), "Car");
            // positions must be set before positionIndex leaves -1, because Update reads them from
            // the next frame on.
            positions = route.points;

            // Draw route
            PolylineLayer d = new PolylineLayer(positions, Color.red, 3);
            OnlineMapsDrawingElementManager.AddItem(d);

            // Start from the first point of a route.
            positionIndex = 0;
        }
    }
}
