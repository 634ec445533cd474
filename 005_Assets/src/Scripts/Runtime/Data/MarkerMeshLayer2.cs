/*
 * Defines two small holders nested in a map marker layer: a quad that ties a marker to the four
 * corners of its flat area, and a sort entry that ties a marker to an altitude. The clear methods
 * drop the held references.
 */
using UnityEngine;

public partial class MarkerMeshLayer2 : MarkerMeshLayer
{
    /// <summary>
    /// Flat area that a marker covers on the map mesh.
    /// </summary>
    internal partial class MarkerQuad
    {
        /// <summary>
        /// Nulls both the marker and its corner array.
        /// </summary>
        public void ClearState01()
        {
            Marker = null;
            polygon = null;
        }

        public MarkerQuad(OnlineMapsMarker marker, Vector3 corner1, Vector3 corner2, Vector3 corner3, Vector3 corner4)
        {
            Marker = marker;
            // Stores the corners flattened as x,z pairs in the order given, dropping y; corner1
            // (1, 5, 2) adds 1 and 2.
            polygon = new double[] { corner1.x, corner1.z, corner2.x, corner2.z, corner3.x, corner3.z, corner4.x, corner4.z };
        }

        public void ClearState13()
        {
            Marker = null;
            polygon = null;
        }

        public void ClearState17()
        {
            Marker = null;
            polygon = null;
        }

        public void ClearState23()
        {
            Marker = null;
            polygon = null;
        }
    }

    /// <summary>
    /// Marker with its altitude, used to sort the markers.
    /// </summary>
    internal partial class MarkerSortEntry
    {
        public OnlineMapsMarker Marker;
        public float Altitude;

        /// <summary>
        /// Drops only the marker reference; Altitude keeps its value.
        /// </summary>
        public void ClearMarkerRef12()
        {
            Marker = null;
        }

        public void ClearMarkerRef51()
        {
            Marker = null;
        }
    }
}
