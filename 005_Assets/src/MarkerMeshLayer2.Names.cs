// The marker mesh layer's quads and sort entries under the many names its fragments call their members, and the
// cache of its sort delegates (the compiler's lambda cache, which the decompiled fragments name SortDelegates).
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class MarkerMeshLayer2
{
    /// <summary>The first capacity of the layer's lists.</summary>
    private const int arrayCapacityScopes = 16;

    /// <summary>Markers in one mesh: four vertices each, within a mesh's 65000 vertices.</summary>
    private const int maxMarkersPerMesh = 16250;

    /// <summary>The highest elevation of the map, scaled (the height of the markers' bounds).</summary>
    private float ElevMax { get { return HasActiveElevationManager ? ElevationManager.maxValue * ElevationManager.scale : 0; } }

    /// <summary>
    /// Returns the same object as ElevationManager, so both names sample the same elevation data.
    /// </summary>
    private OnlineMapsElevationManagerBase ElevationSampler { get { return ElevationManager; } }

    /// <summary>The projection that places the view's centre (one fragment names it center).</summary>
    private CoordinateTransform center { get { return Map.projection; } }

    /// <summary>
    /// Passes its arguments unchanged to CommitBatchMeshes. RebuildMarkers commits its final,
    /// possibly partial, batch through this method.
    /// </summary>
    private void UpdateMeshSubmeshes(int batch, List<Texture> textures, List<List<int>> indexes, int markerIndex) { CommitBatchMeshes(batch, textures, indexes, markerIndex); }

    /// <summary>The view that the markers are rebuilt for (the compiler's closure, which the decompiled fragments name
    /// RebuildContext): its corners, zoom, and whether a marker shows in it.</summary>
    private sealed class RebuildContext
    {
        public MarkerMeshLayer2 Owner;
        public double LeftLng, TopLat, RightLng, BottomLat;
        public int Zoom;
        /// <summary>
        /// Reads and writes the same field as Zoom, so setting either one changes what IsVisible
        /// tests.
        /// </summary>
        public int zoom { get { return Zoom; } set { Zoom = value; } }

        public bool IsVisible(OnlineMapsMarker marker)
        {
            // A disabled marker, or one whose zoom range excludes Zoom, is hidden whatever its
            // position.
            if (!marker.enabled || !marker.range.IsWithinBounds(Zoom)) return false;
            double lng, lat;
            marker.GetPosition(out lng, out lat);
            // Latitude must lie in [BottomLat, TopLat], both ends included. If LeftLng > RightLng,
            // the view crosses the ±180 meridian and either side passes. With Left 170 and Right
            // -170, both 175 and -175 are visible.
            return lat <= TopLat && lat >= BottomLat && (LeftLng <= RightLng ? lng >= LeftLng && lng <= RightLng : lng >= LeftLng || lng <= RightLng);
        }
    }

    internal partial class MarkerQuad
    {
        /// <summary>
        /// Every ClearStateNN does exactly what ClearState01 does, so callers may use any of these
        /// names.
        /// </summary>
        public void ClearState02() { ClearState01(); }
        public void ClearState04() { ClearState01(); }
        public void ClearState09() { ClearState01(); }
        public void ClearState11() { ClearState01(); }
        public void ClearState12() { ClearState01(); }
        public void ClearState14() { ClearState01(); }
        public void ClearState15() { ClearState01(); }
        public void ClearState16() { ClearState01(); }
        public void ClearState20() { ClearState01(); }
        public void ClearState24() { ClearState01(); }
        public void ClearState25() { ClearState01(); }
        public void ClearState27() { ClearState01(); }
        public void ClearState28() { ClearState01(); }
        public void ClearState29() { ClearState01(); }
        public void ClearState30() { ClearState01(); }
        public void ClearState32() { ClearState01(); }
        public void ClearState36() { ClearState01(); }
        public void ClearState38() { ClearState01(); }
    }

    internal partial class MarkerSortEntry
    {
        /// <summary>
        /// Every ClearMarkerRefNN does exactly what ClearMarkerRef12 does.
        /// </summary>
        public void ClearMarkerRef03() { ClearMarkerRef12(); }
        public void ClearMarkerRef11() { ClearMarkerRef12(); }
        public void ClearMarkerRef18() { ClearMarkerRef12(); }
        public void ClearMarkerRef19() { ClearMarkerRef12(); }
        public void ClearMarkerRef23() { ClearMarkerRef12(); }
        public void ClearMarkerRef24() { ClearMarkerRef12(); }
        public void ClearMarkerRef26() { ClearMarkerRef12(); }
        public void ClearMarkerRef30() { ClearMarkerRef12(); }
        public void ClearMarkerRef31() { ClearMarkerRef12(); }
        public void ClearMarkerRef33() { ClearMarkerRef12(); }
        public void ClearMarkerRef34() { ClearMarkerRef12(); }
        public void ClearMarkerRef37() { ClearMarkerRef12(); }
        public void ClearMarkerRef39() { ClearMarkerRef12(); }
        public void ClearMarkerRef43() { ClearMarkerRef12(); }
        public void ClearMarkerRef45() { ClearMarkerRef12(); }
        public void ClearMarkerRef46() { ClearMarkerRef12(); }
        public void ClearMarkerRef48() { ClearMarkerRef12(); }
        public void ClearMarkerRef50() { ClearMarkerRef12(); }
        public void ClearMarkerRef54() { ClearMarkerRef12(); }
        public void ClearMarkerRef55() { ClearMarkerRef12(); }
    }

    /// <summary>
    /// Instance supplies the methods. The static fields cache the delegates made from them, so the
    /// first rebuild creates each delegate and later rebuilds reuse it.
    /// </summary>
    private sealed class SortDelegates
    {
        public static readonly SortDelegates Instance = new SortDelegates();
        public static Func<OnlineMapsMarker, OnlineMapsMarker> SelectMarker;
        public static Func<OnlineMapsMarker, double> ColatitudeSelector;
        public static Func<MarkerSortEntry, float> AltitudeSelector;

        public OnlineMapsMarker Identity(OnlineMapsMarker marker) { return marker; }
        /// <summary>
        /// This is the default sort key for markers when no MarkerComparer is set.
        /// </summary>
        public double GetColatitude(OnlineMapsMarker marker) { return marker.Colatitude; }
        public float GetAltitude(MarkerSortEntry entry) { return entry.Altitude; }
    }
}
