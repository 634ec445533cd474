/*
 * Moves a 3D marker along a driving route to a point the user clicks on the map. Start places the
 * marker at the map's current center and subscribes to map clicks. Each click places or moves a
 * target marker and requests directions from the marker's position to the clicked coordinates. The
 * response's first route is drawn as a green polyline, and its points feed Update. Update then
 * advances the marker segment by segment, turning it toward each segment's heading and keeping the
 * map centered on it.
 */
using System;
using UnityEngine;

namespace SylaRa.OnlineMapsDemos
{
    /// <summary>
    /// Demo script for driving to an address using a route.
    /// For getting the route using Google Maps Directions API with Server-Side key.
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Demos/DriveToPointByRoute")]
    public class DriveToPointByRoute : MonoBehaviour
    {
        public GameObject prefab;
        public GameObject targetPrefab;
        /// <summary>
        /// Divisor in Update's per-segment travel time, scaled by 3600, so a larger value moves the
        /// marker faster.
        /// </summary>
        public float speed;
        public float markerScale = 5;
        public float targetScale = 5;
        public float rotation;

        private OnlineMaps map;
        private OnlineMapsTileSetControl control;
        private OnlineMapsMarker3D marker;
        private OnlineMapsMarker3D target;
        private double markerX;
        private double markerY;
        private double targetX;
        private double targetY;

        /// <summary>
        /// Points of the first route's overview polyline; consecutive pairs form the segments
        /// Update walks.
        /// </summary>
        private OnlineMapsVector2d[] points;
        /// <summary>
        /// Fraction from 0 to 1 of the current segment already travelled; reset to 0 on each new
        /// segment.
        /// </summary>
        private double t;
        private PolylineLayer line;
        /// <summary>
        /// Index of the current segment's start point, or -1 while there is no route to follow or
        /// the route is finished.
        /// </summary>
        private int pIndex = -1;
        private float targetAngle;

        private void Start()
        {
            map = OnlineMaps.instance;
            control = OnlineMapsTileSetControl.instance;
            control.OnMapClick += OnMapClick;
            map.GetPosition(out markerX, out markerY);
            marker = OnlineMapsMarker3DManager.CreateItem(markerX, markerY, prefab);
            marker.scale = markerScale;
            marker.rotationY = rotation;
        }

        /// <summary>
        /// Handles OnMapClick event of Online Maps control.
        /// </summary>
        private void OnMapClick()
        {
            control.GetCoords(out targetX, out targetY);
            // The target marker is created on the first click only; later clicks just move it.
            if (target == null)
            {
                target = OnlineMapsMarker3DManager.CreateItem(targetX, targetY, targetPrefab);
                target.scale = targetScale;
            }
            else target.SetPosition(targetX, targetY);

            double a1, b1, a2, b2;
            map.projection.CoordinatesToTile(markerX, markerY, map.zoom, out a1, out b1);
            map.projection.CoordinatesToTile(targetX, targetY, map.zoom, out a2, out b2);
            rotation = (float) MapGeometry.Bearing(a1, b1, a2, b2) - 90;

            // Without a Google Maps key no directions are requested, so the marker stays where it
            // is.
            if (!OnlineMapsKeyManager.GoogleMapsEnabled)
            {
                Debug.LogWarning("Please enter Map / Key Manager / Google Maps");
                return;
            }
            MapRequest2 api = new MapRequest2(OnlineMapsKeyManager.GoogleMaps(), new Vector2((float)markerX, (float)markerY), control.GetCoords());
            // The callback is attached before BuildDirectionsUrl is called.
            api.ResultCallback += OnRequestComplete;
            api.BuildDirectionsUrl();
        }

        /// <summary>
        /// Handles the response of the route request.
        /// </summary>
        private void OnRequestComplete(string response)
        {
            DirectionsResponse result = MapRequest2.TryWrapPlain(response);
            // A null result or one with no routes leaves any previous line and movement unchanged.
            if (result == null || result.routes.Length == 0)
            {
                Debug.Log("No result");
                return;
            }
            points = result.routes[0].overviewPolyline;
            if (line == null)
            {
                line = new PolylineLayer(points, Color.green, 3);
                OnlineMapsInteractiveElementManager<OnlineMapsDrawingElementManager, DrawingElement>.AddItem(line);
            }
            else line.Points = points;
            // Starting at segment 0 switches Update from idle to moving.
            pIndex = 0;
        }

        /// <summary>
        /// Update is called every frame, if the MonoBehaviour is enabled.
        /// </summary>
        private void Update()
        {
            if (pIndex == -1) return;
            OnlineMapsVector2d pmarker = points[pIndex];
            OnlineMapsVector2d pmarker2 = points[pIndex + 1];

            double x1, x2, y1, y2;
            map.projection.CoordinatesToTile(pmarker.x, pmarker.y, map.zoom, out x1, out y1);
            map.projection.CoordinatesToTile(pmarker2.x, pmarker2.y, map.zoom, out x2, out y2);

            double dx, dy;
            MapGeometry.GeoDistanceParts(pmarker.x, pmarker.y, pmarker2.x, pmarker2.y, out dx, out dy);
            // Travel time for this segment, so t grows by the share covered this frame; for
            // example, distance 1 and speed 60 give delta 60, and a 0.5 s frame adds 1/120 to t.
            double delta = Math.Sqrt(dx * dx + dy * dy) / speed * 3600;
            t += Time.deltaTime / delta;

            OnlineMapsVector2d temp;
            // While inside the segment the marker is interpolated between its two ends.
            if (t < 1)
            {
                temp = OnlineMapsVector2d.LerpClamped01(pmarker, pmarker2, t);
                marker.SetPosition(temp.x, temp.y);
                targetAngle = (float) MapGeometry.Bearing(x1, y1, x2, y2) - 90;
            }
            else
            {
                // On reaching the segment end the marker snaps to it, and the next segment starts
                // from t = 0.
                temp = pmarker2;
                marker.SetPosition(temp.x, temp.y);

                pIndex++;
                t = 0;
                // The last valid segment starts at Length - 2, so reaching Length - 1 ends the
                // trip.
                if (pIndex >= points.Length - 1)
                {
                    Debug.Log("Finish");
                    pIndex = -1;
                }
                else
                {
                    OnlineMapsVector2d pmarker3 = points[pIndex + 1];

                    map.projection.CoordinatesToTile(pmarker2.x, pmarker2.y, map.zoom, out x1, out y1);
                    map.projection.CoordinatesToTile(pmarker3.x, pmarker3.y, map.zoom, out x2, out y2);
                    // Heading is computed in tile coordinates at the current zoom and offset by
                    // -90 degrees.
                    targetAngle = (float) MapGeometry.Bearing(x1, y1, x2, y2) - 90;
                }
            }

            // Eases the marker's rotation toward the heading rather than turning it instantly.
            marker.rotationY = Mathf.LerpAngle(marker.rotationY, targetAngle, Time.deltaTime * 10);

            marker.GetPosition(out markerX, out markerY);
            // Keeps the map centered on the moving marker.
            map.SetPosition(markerX, markerY);
        }
    }
}
