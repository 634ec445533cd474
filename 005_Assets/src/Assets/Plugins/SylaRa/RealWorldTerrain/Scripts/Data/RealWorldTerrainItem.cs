/*
 * Represents one tile of a generated real-world terrain and maps between geographic coordinates
 * and positions on that tile. The tile's Mercator edges and bounds come from the base class. Its
 * surface is either a Unity Terrain or mesh renderers, chosen by prefs.resultType. The texture
 * accessors and GetWorldPosition branch on that setting: Terrain mode reads the terrain layers and
 * heightmap, and mesh mode reads materials and casts physics rays. Lookups by world position are
 * passed to the owning container.
 */
using System;
using UnityEngine;

namespace SylaRa.RealWorldTerrain
{
    [Serializable]
    [AddComponentMenu("")]
    public class RealWorldTerrainItem : RealWorldTerrainMonoBase
    {
        public RealWorldTerrainContainer container;
        public int x;
        public int y;

        public int ry;

        public bool needUpdate = false;

        public MeshFilter meshFilter;
        public Terrain terrain;

        /// <summary>
        /// Yields null when no Terrain is assigned, which is the usual case for mesh results, so
        /// callers must check it before use.
        /// </summary>
        public TerrainData terrainData
        {
            get
            {
                if (terrain == null) return default(TerrainData);
                return terrain.terrainData;
            }
        }

        /// <summary>
        /// Reads and writes only the first terrain layer's diffuse texture in Terrain mode, or the
        /// material main texture in mesh mode.
        /// </summary>
        public Texture2D texture
        {
            get
            {
                if (prefs.resultType == TerrainResultType.Terrain)
                {
                    if (terrainData == null || terrainData.terrainLayers.Length == 0) return default(Texture2D);
                    TerrainLayer layer = terrainData.terrainLayers[0];
                    if (layer != null) return layer.diffuseTexture;
                    else return default(Texture2D);
                }
                else
                {
                    // A renderer on this object takes priority, and the first child renderer is
                    // used only when this object has none.
                    MeshRenderer r = GetComponent<MeshRenderer>();
                    if (r == null)
                    {
                        r = GetComponentInChildren<MeshRenderer>();
                        if (r == null) return default(Texture2D);
                    }

                    if (r.sharedMaterial != null) return r.sharedMaterial.mainTexture as Texture2D;
                    return default(Texture2D);
                }
            }
            set
            {
                if (prefs.resultType == TerrainResultType.Terrain)
                {
                    if (terrainData == null) return;

                    // Does nothing when the terrain has no layers, because no layer slot is
                    // created here.
                    TerrainLayer[] ls = terrainData.terrainLayers;
                    if (ls.Length == 0) return;

                    if (ls[0] == null)
                    {
                        // An empty first slot gets a new layer whose tile size equals the
                        // terrain's X/Z size, so the texture spans the whole tile exactly once.
                        ls[0] = new TerrainLayer {tileSize = new Vector2(terrainData.size.x, terrainData.size.z)};
                    }
                    ls[0].diffuseTexture = value;

                    // The array is assigned back so that the edited slot 0 is stored on the
                    // terrain data.
                    terrainData.terrainLayers = ls;
                }
                else
                {
                    MeshRenderer r = GetComponent<MeshRenderer>();
                    if (r != null)
                    {
                        // When this object has its own renderer, child renderers are left
                        // unchanged; otherwise every child renderer's shared material is updated.
                        r.sharedMaterial.mainTexture = value;
                        return;
                    }
                    MeshRenderer[] rs = GetComponentsInChildren<MeshRenderer>();
                    foreach (MeshRenderer _r in rs) _r.sharedMaterial.mainTexture = value;
                }
            }
        }

        /// <summary>
        /// Gets the interpolated heightmap value for mercator coordinates.
        /// </summary>
        /// <param name="longitude">Longitude in Spherical Mercator.</param>
        /// <param name="latitude">Latitude in Spherical Mercator.</param>
        /// <returns>height</returns>
        public float GetHeightmapValueByMercator(double longitude, double latitude)
        {
            // Normalizes the point to 0..1 across the tile. For example, left 0.5, right 0.6 and
            // longitude 0.525 give x = 0.25, while top 0.3, bottom 0.4 and latitude 0.32 give y =
            // 0.2, which is sampled at 0.8. Mercator y grows toward the bottom edge, but terrain z
            // grows from the near edge, so y is flipped. Values outside the tile are not clamped
            // here.
            float x = (float)((longitude - leftMercator) / (rightMercator - leftMercator));
            float y = (float)((latitude - topMercator) / (bottomMercator - topMercator));
            return terrainData.GetInterpolatedHeight(x, 1 - y);
        }

        /// <summary>
        /// Gets world coordinates from Geo coordinates (longitude, latitude).
        /// </summary>
        /// <param name="longitude">Longitude in WGS84.</param>
        /// <param name="latitude">Latitude in WGS84.</param>
        /// <param name="worldPosition">World position</param>
        /// <returns>Returns True if the coordinates is in the tile</returns>
        public override bool GetWorldPosition(double longitude, double latitude, out Vector3 worldPosition)
        {
            // The out value stays zero on every false return.
            worldPosition = default(Vector3);
            if (!Contains(longitude, latitude))
            {
                Debug.Log("Wrong coordinates");
                return false;
            }

            // The stored bounds are relative to the container, so they are shifted by the
            // container's position into world space.
            Bounds nBounds = new Bounds(bounds.center + container.transform.position, bounds.size);

            double mx, my;
            GeoUtils.ToMercatorUnit(longitude, latitude, out mx, out my);

            // Clamping keeps points on the edge of the tile inside it despite rounding.
            double ny = GeoUtils.ClampToRange((mx - leftMercator) / width, 0, 1);
            double nz = GeoUtils.ClampToRange(1 - (my - topMercator) / height, 0, 1);

            double worldX = nBounds.size.x * ny + nBounds.min.x;
            double worldZ = nBounds.size.z * nz + nBounds.min.z;

            if (prefs.resultType == TerrainResultType.Terrain)
            {
                if (terrain == null) return false;

                TerrainData terrainData = this.terrainData;
                Vector3 terrainSize = terrainData.size;
                Vector3 pos = transform.position;
                // Rejects points outside this terrain's own X/Z rectangle, measured from its
                // transform.
                if (pos.x > worldX || pos.z > worldZ || pos.x + terrainSize.x < worldX || pos.z + terrainSize.z < worldZ) return false;

                double dx = (worldX - terrain.gameObject.transform.position.x) / terrainData.size.x;
                double dz = (worldZ - terrain.gameObject.transform.position.z) / terrainData.size.z;
                // The sampled height is relative to the terrain, so the item's Y position is
                // added.
                double height = terrainData.GetInterpolatedHeight((float)dx, (float)dz) + pos.y;
                worldPosition.x = (float)worldX;
                worldPosition.y = (float)height;
                worldPosition.z = (float)worldZ;
            }
            else
            {
                if (nBounds.min.x > worldX || nBounds.min.z > worldZ || nBounds.max.x < worldX || nBounds.max.z < worldZ) return false;

                float height = 0;
                // Casts downward from 10 units above the top of the bounds so that the mesh
                // surface lies below the ray's start.
                RaycastHit[] hits = Physics.RaycastAll(new Vector3((float)worldX, bounds.max.y + 10, (float)worldZ), Vector3.down, float.MaxValue);
                foreach (var hit in hits)
                {
                    // Only hits on objects under a RealWorldTerrainItem count. If none is found,
                    // the height stays 0 while true is still returned.
                    if (hit.transform.gameObject.GetComponentInParent<RealWorldTerrainItem>() != null)
                    {
                        height = hit.point.y;
                        break;
                    }
                }
                worldPosition.x = (float)worldX;
                worldPosition.y = height;
                worldPosition.z = (float)worldZ;
            }

            return true;
        }

        /// <summary>
        /// Gets world coordinates from Geo coordinates (longitude, latitude).
        /// </summary>
        /// <param name="geoPosition">Geo coordinates (longitude, latitude) in WGS84</param>
        /// <param name="worldPosition">World position</param>
        /// <returns>Returns True if the coordinates is in the tile</returns>
        public override bool GetWorldPosition(Vector2 geoPosition, out Vector3 worldPosition)
        {
            // The vector's x is the longitude and its y is the latitude.
            return GetWorldPosition(geoPosition.x, geoPosition.y, out worldPosition);
        }

        public override RealWorldTerrainItem GetItemByWorldPosition(Vector3 worldPosition)
        {
            // Searches across all tiles through the container rather than this tile alone.
            return container.GetItemByWorldPosition(worldPosition);
        }
    }
}
