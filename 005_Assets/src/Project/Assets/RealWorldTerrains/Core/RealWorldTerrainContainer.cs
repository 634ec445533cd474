/*
 * Converts longitude and latitude into a world position on the generated terrain tiles, and finds
 * which tile covers a world point. GetWorldPosition projects the coordinate to Mercator units and
 * normalizes it against the container's Mercator edges. It then scales the result into the
 * container's bounds, offset by the transform. Depending on prefs.resultType it either samples
 * terrain height or raycasts down onto meshes. Both branches and GetItemByWorldPosition pick a
 * tile by testing only X and Z against that item's bounds shifted by the container position.
 */
using System;
using System.Linq;
using UnityEngine;

namespace SylaRa.RealWorldTerrain
{
    /// <summary>
    /// Container with game elements of the terrain.
    /// </summary>
    [Serializable]
    [AddComponentMenu("")]
    public class RealWorldTerrainContainer : RealWorldTerrainMonoBase
    {
        /// <summary>
        /// Subfolder of project folder to store terrain assets
        /// </summary>
        public string folder;

        /// <summary>
        /// Number of terrains by width and height
        /// </summary>
        public RealWorldTerrainVector2i terrainCount;

        /// <summary>
        /// Title of terrain
        /// </summary>
        public string title;

        /// <summary>
        /// List of created terrains
        /// </summary>
        public RealWorldTerrainItem[] terrains;

        /// <summary>
        /// Rendering density and distance settings kept with the container; this code only gives
        /// their defaults and does not read them.
        /// </summary>
        public float billboardStart = 50f;
        public float detailDensity = 1f;
        public float detailDistance = 80f;
        public float treeDistance = 2000f;

        /// <summary>
        /// Gets position on <see cref="RealWorldTerrainItem"/> by coordinate if terrain exists.
        /// </summary>
        /// <param name="longitude"></param>
        /// <param name="latitude"></param>
        /// <param name="result"></param>
        /// <returns>true - results is correct. false - results is incorrect.</returns>
        public override bool GetWorldPosition(double longitude, double latitude, out Vector3 result)
        {
            result = Vector3.zero;
            // Coordinates outside the area fail before the tile array is touched, so no projection
            // or lookup is wasted on them.
            if (!Contains(longitude, latitude)) { Debug.Log("Wrong coordinates"); return false; }

            if (terrains == null || terrains.Length == 0) return false;

            double mx, my;
            MercatorProjection.ToMercatorUnit(longitude, latitude, out mx, out my);

            // Normalizes against the area edges; with leftMercator 0.2, rightMercator 0.4 and mx
            // 0.25, tx is 0.25. ty is 0 at the top edge and 1 at the bottom edge.
            double tx = (mx - leftMercator) / (rightMercator - leftMercator);
            double ty = (my - topMercator) / (bottomMercator - topMercator);

            // Clamping keeps a point that lands just past an edge through rounding on the border.
            // Using 1 - ty puts the top edge at the largest Z.
            double relativeX                        = MercatorProjection.ClampToRange(tx, 0, 1);
            double relativeZ                        = MercatorProjection.ClampToRange(1 - ty, 0, 1);
            // Item and container bounds are stored relative to the container, so the transform
            // position is added to get world space.
            Bounds b                                = new Bounds(bounds.center + transform.position, bounds.size);

            // With size.x 1000, min.x -500 and relativeX 0.25, x is 1000 * 0.25 - 500 = -250.
            double x                                = b.size.x * relativeX + b.min.x;
            double z                                = b.size.z * relativeZ + b.min.z;

            if (prefs.resultType == TerrainResultType.collider)
            {
                // The first tile whose XZ box contains the point wins, so a point on a shared edge
                // goes to the tile with the lower index.
                Terrain t = null;
                for (int i = 0; i < terrains.Length; i++)
                {
                    RealWorldTerrainItem terrainItem = terrains[i];

                    Bounds bounds = new Bounds(terrainItem.bounds.center + transform.position, terrainItem.bounds.size);
                    if (bounds.min.x <= x && bounds.min.z <= z && bounds.max.x >= x && bounds.max.z >= z)
                    {
                        t = terrainItem.terrain;
                        break;
                    }
                }

                if (t == null) return false;

                // GetInterpolatedHeight takes 0 to 1 fractions across the tile. With x 250, a tile
                // at x 0 and width 500, fx is 0.5.
                double fx       = (x - t.gameObject.transform.position.x) / t.terrainData.size.x;
                double fz       = (z - t.gameObject.transform.position.z) / t.terrainData.size.z;
                // The sampled height is relative to the terrain object, so the terrain's world Y
                // is added.
                double altitude = t.terrainData.GetInterpolatedHeight((float)fx, (float)fz) + t.gameObject.transform.position.y;

                result.x = (float)x;
                result.y = (float)altitude;
                result.z = (float)z;
            }
            else if (prefs.resultType == TerrainResultType.mesh)
            {
                bool found = false;
                for (int i = 0; i < terrains.Length; i++)
                {
                    RealWorldTerrainItem terrainItem = terrains[i];

                    Bounds bounds = new Bounds(terrainItem.bounds.center + transform.position, terrainItem.bounds.size);
                    if (bounds.min.x <= x && bounds.min.z <= z && bounds.max.x >= x && bounds.max.z >= z)
                    {
                        float altitude = 0;
                        // The ray starts 10 units above the tile's top. RaycastAll gives no
                        // ordering, so the first listed hit belonging to a terrain item is taken.
                        // If nothing matches, altitude stays 0 and the result still counts as
                        // found.
                        foreach (RaycastHit hit in Physics.RaycastAll(new Vector3((float)x, terrainItem.bounds.max.y + 10, (float)z), Vector3.down, float.MaxValue))
                        {
                            if (hit.transform.gameObject.GetComponentInParent<RealWorldTerrainItem>() != null)
                            {
                                altitude = hit.point.y;
                                break;
                            }
                        }

                        result.x = (float)x;
                        result.y = altitude;
                        result.z = (float)z;
                        found = true;
                        break;
                    }
                }

                // Fails only when no tile box contains the point, not when the raycast misses.
                if (!found) return false;
            }

            return true;
        }

        /// <summary>
        /// Gets position on <see cref="RealWorldTerrainItem"/> by coordinate if terrain exists.
        /// </summary>
        /// <param name="coordinates"></param>
        /// <param name="result"></param>
        /// <returns>true - results is correct. false - results is incorrect.</returns>
        public override bool GetWorldPosition(Vector2 coordinates, out Vector3 result) { return GetWorldPosition(coordinates.x, coordinates.y, out result); }

        /// <summary>
        /// Gets <see cref="RealWorldTerrainItem"/> by world position.
        /// </summary>
        /// <param name="worldPosition"></param>
        /// <returns> If terrain exists, returns <see cref="RealWorldTerrainItem"/> otherwise null</returns>
        public override RealWorldTerrainItem GetItemByWorldPosition(Vector3 worldPosition)
        {
            // Returns the first non-null item whose XZ box contains the point, ignoring height.
            for (int i = 0; i < terrains.Length; i++)
            {
                RealWorldTerrainItem terrain = terrains[i];
                if (terrain == null) continue;

                Bounds bounds = new Bounds(terrain.bounds.center + transform.position, terrain.bounds.size);

                if (bounds.min.x <= worldPosition.x && 
                    bounds.min.z <= worldPosition.z && 
                    bounds.max.x >= worldPosition.x &&
                    bounds.max.z >= worldPosition.z) return terrain;
            }

            return null;
        }

        /// <summary>
        /// Gets all containers in the scene
        /// </summary>
        public static RealWorldTerrainContainer[] GetInstances()
        {
            // FindObjectsOfType returns only active containers, and ToArray makes another array
            // from its result.
            return FindObjectsOfType<RealWorldTerrainContainer>().ToArray();
        }
    }
}
