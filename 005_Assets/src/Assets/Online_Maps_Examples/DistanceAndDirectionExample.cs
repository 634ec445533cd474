/*
 * When Calc is pressed, logs the geo distance between two points, the bearing from the user point
 * to the marker point computed from zoom 15 tile positions, and that bearing minus the compass
 * heading.
 */
using System;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/DistanceAndDirectionExample")]
    public class DistanceAndDirectionExample : MonoBehaviour
    {
        public Vector2 userCoordinares;
        public Vector2 markerCoordinates;

        public float compassTrueHeading;

        private void OnGUI()
        {
            if (GUI.Button(new Rect(5f, 5f, 100f, 30f), "Calc"))
            {
                float distance = MapGeometry.GeoDistanceVector(userCoordinares, markerCoordinates).magnitude;
                Debug.Log("Distance: " + distance);

                int zoom = 15;
                // Subtraction binds tighter than the shift, so this is 1 << 14 = 16384.
                int maxTileX = 1 << zoom - 1;

                double userTileX, userTileY;
                OnlineMaps.instance.projection.CoordinatesToTile(userCoordinares.x, userCoordinares.y, zoom, out userTileX, out userTileY);
                double markerTileX, markerTileY;
                OnlineMaps.instance.projection.CoordinatesToTile(markerCoordinates.x, markerCoordinates.y, zoom, out markerTileX, out markerTileY);

                double angle = MapGeometry.Bearing(userTileX, userTileY, markerTileX, markerTileY);
                // If the points lie more than maxTileX tiles apart horizontally, the bearing is
                // reflected, e.g. 90 becomes 270.
                if (Math.Abs(userTileX - markerTileX) > maxTileX)
                {
                    angle = 360d - angle;
                }
                Debug.Log("Angle: " + angle);

                // Not normalized: angle 30 with heading 350 gives -320.
                double relativeAngle = angle - compassTrueHeading;
                Debug.Log("Relative angle: " + relativeAngle);
            }
        }
    }
}
