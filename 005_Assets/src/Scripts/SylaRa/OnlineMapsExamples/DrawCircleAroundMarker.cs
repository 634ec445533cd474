using System;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// The example demonstrates how to draw circles using <see cref="PolygonMeshDrawing"/> and <see cref="MapGeometry.DestinationPoint"/>.\
    /// The circle will be properly draw for any provider, zoom level and map position.\
    /// The example shows a circle with radius of 0.1 kilometers.
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/DrawCircleAroundMarker")]
    public class DrawCircleAroundMarker : MonoBehaviour
    {
        /// <summary>
        /// Drawing radius in kilometers.
        /// </summary>
        public float radiusKM = 0.1f;

        /// <summary>
        /// The number of segments with which it is drawn circle.
        /// </summary>
        public int segments = 32;

        private void Start()
        {
            OnlineMapsControlBase.instance.OnMapClick += OnMapClick;
        }

        private void OnMapClick()
        {
            double lng, lat;
            OnlineMapsControlBase.instance.GetCoords(out lng, out lat);
            OnlineMapsMarkerManager.CreateItem(lng, lat, "Marker " + OnlineMapsMarkerManager.CountItems);

            OnlineMaps     bMap    = OnlineMaps.instance;
            
            double topLat, topLng;
            MapGeometry.DestinationPoint(lng, lat, radiusKM, 90, out topLng, out topLat);
            
            double x, y;
            // Both conversions must use the same zoom, 20, so that their tile coordinates can be
            // subtracted.
            bMap.projection.CoordinatesToTile(lng, lat, 20, out x, out y);
            
            double tx, ty;
            bMap.projection.CoordinatesToTile(topLng, topLat, 20 ,out tx, out ty);
            
            // Only the horizontal tile offset is used as the radius, which is why the destination
            // point is taken due east.
            double tileRadius = tx - x;
            
            OnlineMapsVector2d[] circlePositions = new OnlineMapsVector2d[segments];
            
            // Angle step in degrees. For example, 32 segments gives 11.25 degrees.
            double seed = 360d / segments;
            
            for (int i = 0; i < segments; i++)
            {
                // The circle is built in tile space and converted back, so it looks round on the
                // projected map rather than in raw degrees.
                double tilePosX = x + Math.Cos(seed * i * Math.PI / 180) * tileRadius;
                double tilePosZ = y + Math.Sin(seed * i * Math.PI / 180) * tileRadius;
                // This overwrites the clicked lng and lat, which were already used for the marker.
                bMap.projection.TileToCoordinates(tilePosX, tilePosZ, 20, out lng, out lat);
                circlePositions[i] = new OnlineMapsVector2d(lng, lat);
            }

            // Add new drawing circle.
            OnlineMapsDrawingElementManager.AddItem(new PolygonMeshDrawing(circlePositions, Color.red, 3));
        }
    }
}
