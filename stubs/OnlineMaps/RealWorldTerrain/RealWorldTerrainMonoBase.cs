// Stand-in for Real World Terrain's MonoBehaviour base (absent from the repository): the area a generated terrain (or
// one of its tiles) covers, in Mercator units (0..1) and coordinates, its bounds in the scene and its preferences.
using UnityEngine;

namespace SylaRa.RealWorldTerrain
{
    public abstract partial class RealWorldTerrainMonoBase : MonoBehaviour
    {
        public RealWorldTerrainPrefs prefs = new RealWorldTerrainPrefs();
        public Bounds bounds;
        public double leftLongitude, topLatitude, rightLongitude, bottomLatitude;
        public double leftMercator, topMercator, rightMercator, bottomMercator;

        /// <summary>The width and height of the area in Mercator units.</summary>
        public double width { get { return rightMercator - leftMercator; } }
        public double height { get { return bottomMercator - topMercator; } }

        /// <summary>Sets the area from its corners' coordinates.</summary>
        public void SetCoordinates(double left, double top, double right, double bottom)
        {
            leftLongitude = left;
            topLatitude = top;
            rightLongitude = right;
            bottomLatitude = bottom;
            GeoUtils.ToMercatorUnit(left, top, out leftMercator, out topMercator);
            GeoUtils.ToMercatorUnit(right, bottom, out rightMercator, out bottomMercator);
        }

        public bool Contains(double longitude, double latitude)
        {
            return longitude >= leftLongitude && longitude <= rightLongitude && latitude <= topLatitude && latitude >= bottomLatitude;
        }

        public abstract RealWorldTerrainItem GetItemByWorldPosition(Vector3 worldPosition);
        public abstract bool GetWorldPosition(Vector2 coordinates, out Vector3 result);
        public abstract bool GetWorldPosition(double longitude, double latitude, out Vector3 result);
    }
}
