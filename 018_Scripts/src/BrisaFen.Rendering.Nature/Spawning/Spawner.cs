using UnityEngine;

namespace BrisaFen.Rendering.Nature.Spawning
{
    /// <summary>
    /// Places a detail as Unity's terrain does: each texel of the detail layer holds a count of instances, scaled by
    /// the terrain's detail density; each instance lies at a random spot in its texel, on the terrain's height, turned
    /// to the surface normal and at random about it, sized between the prototype's minimum and maximum. The random
    /// values come from RandomCache by a hash of layer, texel and instance, so a cell is placed the same way each build.
    /// </summary>
    public class Spawner : ISpawner
    {
        public struct Instance
        {
            public Vector3 Position;
            public Quaternion Rotation;
            public Vector3 Scale;
        }

        public struct Random
        {
            public Vector4 Value;
        }

        private readonly TerrainDetail _detail;

        protected DetailTransform Settings => _detail.GetProperty<DetailTransform>();

        public Spawner(TerrainDetail detail)
        {
            _detail = detail;
        }

        public virtual bool Refresh(TerrainDetail terrainDetail) => false;

        /// <summary>
        /// Uses the same count per texel as Spawn, so it bounds what Spawn writes for this rect. A
        /// texel value of 3 at density 0.5 gives RoundToInt(1.5) = 2.
        /// </summary>
        public int GetCapacity(TerrainData terrainData, in TerrainRect terrainRect)
        {
            var rect = new DetailmapRect(terrainRect, terrainData);
            var map = terrainData.Detailmaps[_detail.Index];
            var capacity = 0;
            for (var y = rect.Y; y < rect.YMax; y++)
                for (var x = rect.X; x < rect.XMax; x++)
                    capacity += Count(map[x, y], terrainData.Density);
            return capacity;
        }

        public void Spawn(TerrainData terrainData, in TerrainRect terrainRect, ref SpawnResult result)
        {
            var rect = new DetailmapRect(terrainRect, terrainData);
            var map = terrainData.Detailmaps[_detail.Index];
            var size = terrainData.Size;
            // World size of one detail texel; a 512-unit terrain at detail resolution 1024 gives
            // 0.5.
            var texelX = size.x / terrainData.DetailResolution;
            var texelZ = size.z / terrainData.DetailResolution;
            var detailSize = _detail.GetProperty<DetailSize>();

            for (var y = rect.Y; y < rect.YMax; y++)
            {
                for (var x = rect.X; x < rect.XMax; x++)
                {
                    var count = Count(map[x, y], terrainData.Density);
                    // Stops once result.Instances is full and drops the rest. result.Count is
                    // never reset here, so several calls can fill one buffer.
                    for (var i = 0; i < count && result.Count < result.Instances.Length; i++)
                    {
                        // The hash covers layer, texel and instance index, so the same instance
                        // always draws the same values.
                        var random = new Random { Value = RandomCache.Get(new RandomHash(_detail.Index).Combine(x).Combine(y).Combine(i)) };
                        var instance = new Instance
                        {
                            Position = new Vector3((x + random.Value.x) * texelX, 0, (y + random.Value.z) * texelZ),
                            Scale = Vector3.Lerp(detailSize.MinScale, detailSize.MaxScale, random.Value.w)
                        };
                        // Normalized 0..1 coordinates across the terrain for the height and normal
                        // lookups.
                        var normalizedX = instance.Position.x / size.x;
                        var normalizedZ = instance.Position.z / size.z;
                        instance.Position.y = terrainData.Surface.GetInterpolatedHeight(normalizedX, normalizedZ);
                        instance.Rotation = Quaternion.FromToRotation(Vector3.up, terrainData.Surface.GetInterpolatedNormal(normalizedX, normalizedZ));
                        SetRotation(ref instance, in random, terrainData);
                        // The offset is applied in the rotated frame, so it follows the surface
                        // tilt and the random turn.
                        instance.Position += instance.Rotation * Settings.Offset;

                        // Bounds grow by instance positions only, not by scale or mesh extent.
                        result.Bounds.Encapsulate(instance.Position);
                        result.Instances[result.Count++] = Matrix4x4.TRS(instance.Position, instance.Rotation, instance.Scale);
                    }
                }
            }
        }

        /// <summary>Turns the instance (already turned to the surface normal) at random about its up axis, then by the prototype's orientation.</summary>
        protected virtual void SetRotation(ref Instance instance, in Random random, TerrainData terrainData)
        {
            instance.Rotation = instance.Rotation * Quaternion.AngleAxis(random.Value.y * 360, Vector3.up) * Settings.Orientation;
        }

        /// <summary>
        /// A texel's value times the density, rounded to the nearest whole instance.
        /// </summary>
        private static int Count(int density, float detailObjectDensity) => Mathf.RoundToInt(density * detailObjectDensity);
    }
}
