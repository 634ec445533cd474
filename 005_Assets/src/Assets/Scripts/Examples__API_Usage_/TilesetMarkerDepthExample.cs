/*
 * Creates three markers one above another at startup and hands a latitude-based comparer to the
 * tileset's marker drawer when that drawer is a MarkerMeshLayer2. It then centers and zooms the
 * map so that all the manager's markers fit.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// The example shows how to draw tileset markers sorted by depth.
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/TilesetMarkerDepthExample")]
    public class TilesetMarkerDepthExample : MonoBehaviour
    {
        private void Start()
        {
            OnlineMaps map = OnlineMaps.instance;

            OnlineMapsMarkerManager.CreateItem(new Vector2(0, 0), null, "");
            OnlineMapsMarkerManager.CreateItem(new Vector2(0, 0.01f), null, "");
            OnlineMapsMarkerManager.CreateItem(new Vector2(0, -0.01f), null, "");

            // The as cast yields null for any other drawer type, so the comparer is set only on
            // MarkerMeshLayer2.
            MarkerMeshLayer2 combinedDrawer = OnlineMapsTileSetControl.instance.markerDrawer as MarkerMeshLayer2;
            if (combinedDrawer != null) combinedDrawer.MarkerComparer = new MarkerPositionComparer();

            Vector2 center;
            int zoom;
            // Takes every marker held by the manager, not only the three created above.
            OnlineMapsMarkerBase[] markers = OnlineMapsMarkerManager.instance.ToArray();
            MapGeometry.FitZoomToMarkers(markers, out center, out zoom, default(Vector2));
            map.position = center;
            map.zoom = zoom;
        }

        public class MarkerPositionComparer : IComparer<OnlineMapsMarker>
        {
            public int Compare(OnlineMapsMarker first, OnlineMapsMarker second)
            {
                // A larger y sorts first, so a marker at y 0.01 comes before one at y 0, which
                // comes before one at y -0.01; equal y returns 0.
                if (first.position.y > second.position.y) return -1;
                if (first.position.y < second.position.y) return 1;
                return 0;
            }
        }
    }
}
