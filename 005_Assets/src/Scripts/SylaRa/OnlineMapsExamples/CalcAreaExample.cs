/*
 * Lets the user place markers on the map by releasing the mouse while holding Left Shift, draws a
 * filled polygon through them and logs its area. Each click adds a marker and its coordinates to
 * two parallel lists and sets the redraw flag. Update copies back positions of markers that have
 * moved, then, with three or more points, triangulates the polygon and sums the triangles' areas.
 * Clear removes the drawing and markers and empties both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/CalcAreaExample")]
    public class CalcAreaExample : MonoBehaviour
    {
        public float borderWidth = 1.0f;
        public Texture2D markerTexture;

        /// <summary>
        /// Parallel to tempPositions: index i in one list matches index i in the other, which
        /// UpdateMarkerPositions relies on.
        /// </summary>
        private List<OnlineMapsMarker> tempMarkers = new List<OnlineMapsMarker>();
        private List<Vector2> tempPositions = new List<Vector2>();

        private OnlineMaps api;
        private bool redraw;
        private PolygonMeshDrawing lineDrawer;
        /// <summary>
        /// Compared with borderWidth each frame so that a changed width reaches the existing
        /// drawing.
        /// </summary>
        private float lastBorderWidth;

        public void Clear()
        {
            if (lineDrawer != null)
            {
                OnlineMapsDrawingElementManager.RemoveItem(lineDrawer, true);
                lineDrawer = null;
            }

            foreach (OnlineMapsMarker m in tempMarkers)
            {
                OnlineMapsMarkerManager.RemoveItem(m, true);
            }
            tempMarkers.Clear();
            tempPositions.Clear();
            redraw = true;
        }

        private void OnMouseUp()
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                Vector2 pos = api.control.GetCoords();
                // The label number comes from the manager's total marker count, so markers created
                // elsewhere also count.
                OnlineMapsMarker m = OnlineMapsMarkerManager.CreateItem(pos, markerTexture, "Marker " + (OnlineMapsMarkerManager.CountItems + 1));
                tempPositions.Add(pos);
                tempMarkers.Add(m);
                redraw = true;
            }
        }

        private void Start()
        {
            api = OnlineMaps.instance;
            lastBorderWidth = borderWidth;
        }

        private void Update()
        {
            if (Math.Abs(lastBorderWidth - borderWidth) > float.Epsilon)
            {
                lastBorderWidth = borderWidth;
                if (lineDrawer != null)
                {
                    lineDrawer.LineWidth = borderWidth;
                    api.Redraw();
                }
            }
            UpdateMarkerPositions();

            if (!redraw) return;
            redraw = false;

            // Fewer than three points form no polygon, but the map is still redrawn so that
            // cleared markers disappear.
            if (tempMarkers.Count < 3)
            {
                api.Redraw();
                return;
            }

            if (lineDrawer == null)
            {
                lineDrawer = new PolygonMeshDrawing(tempPositions, Color.black, borderWidth, new Color(1, 1, 1, 0.3f));
                OnlineMapsDrawingElementManager.AddItem(lineDrawer);
            }

            float area = 0;

            int[] indexes = MapGeometry.Triangulate(tempPositions).ToArray();
            // Indexes come in triples, one per triangle; four points give two triangles and six
            // indexes.
            for (int i = 0; i < indexes.Length / 3; i++)
            {
                Vector2 p1 = tempPositions[indexes[i * 3]];
                Vector2 p2 = tempPositions[indexes[i * 3 + 1]];
                Vector2 p3 = tempPositions[indexes[i * 3 + 2]];

                float a = MapGeometry.GeoDistanceVector(p1, p2).magnitude;
                float b = MapGeometry.GeoDistanceVector(p2, p3).magnitude;
                float c = MapGeometry.GeoDistanceVector(p3, p1).magnitude;
                // Heron's formula, where s is half the perimeter: sides 3, 4 and 5 give s = 6 and
                // area sqrt(6*3*2*1) = 6.
                float s = (a + b + c) / 2;

                area += Mathf.Sqrt(s * (s - a) * (s - b) * (s - c));
            }

            Debug.Log("Area: " + area + " km^2");

            api.Redraw();
        }

        private void UpdateMarkerPositions()
        {
            for (int i = 0; i < tempMarkers.Count; i++)
            {
                // A marker may have been dragged, so its position is copied back and the area
                // recalculated.
                if (tempPositions[i] != tempMarkers[i].position)
                {
                    tempPositions[i] = tempMarkers[i].position;
                    redraw = true;
                }
            }
        }
    }
}
