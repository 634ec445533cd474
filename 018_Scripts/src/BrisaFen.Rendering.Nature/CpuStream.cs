using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaFen.Rendering;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// Hands one cell's detail layers to the instance renderers of one camera: each tile goes to the renderers of the
    /// levels of detail whose distance range it lies in (a compressed layer goes whole to every level, the GPU culls it).
    /// It remembers what it added, so that RemoveBuffersFromRenderers takes it all back out.
    /// </summary>
    public class CpuStream : IDisposable
    {
        public struct RenderSettings
        {
            public Vector3 CameraPosition;
            public Vector3 TerrainPosition;
            public float CullDistance;
        }

        private struct Added
        {
            public IInstanceRenderer Renderer;
            public DetailLayer Layer;
            public int X, Z;
        }

        private readonly Grid _grid;
        private readonly RendererFactory _rendererFactory;
        private readonly List<Added> _added = new List<Added>();

        public CpuCuller Culler { get; }

        public CpuStream(Grid grid, CpuCuller culler, RendererFactory rendererFactory)
        {
            _grid = grid;
            Culler = culler;
            _rendererFactory = rendererFactory;
        }

        public bool CopyDetailLayerToRenderer(Cell cell, DetailLayer layer, RenderSettings settings, out int minLod, out int maxLod)
        {
            minLod = -1;
            maxLod = -1;
            var detail = layer.Detail;
            if (!detail.IsValid) return false;

            var lods = detail.Lods;
            for (var l = 0; l < lods.Length; l++)
            {
                var near = l > 0 ? lods[l - 1].GetProperty<LodCullDistance>().CullDistance : 0f;
                var far = Mathf.Min(lods[l].GetProperty<LodCullDistance>().CullDistance, settings.CullDistance);
                if (near >= far) continue;

                var added = false;
                foreach (var mesh in lods[l].Meshes)
                {
                    var renderer = _rendererFactory.GetRenderer(detail, lods[l], mesh, detail.SupportsIndirectInstancing);
                    if (layer.IsCompressed)
                    {
                        Add(renderer, layer, -1, -1);
                        added = true;
                        continue;
                    }
                    for (var x = 0; x < DetailLayer.TileCount; x++)
                    {
                        for (var z = 0; z < DetailLayer.TileCount; z++)
                        {
                            ref var tile = ref layer[x, z];
                            if (!tile.IsCreated || tile.InstanceCount == 0) continue;
                            var distance = Culler.GetDistance(cell, x, z, tile.WorldBounds);
                            var extent = tile.WorldBounds.extents.magnitude;
                            if (distance + extent < near || distance - extent > far) continue;
                            Add(renderer, layer, x, z);
                            added = true;
                        }
                    }
                }

                if (!added) continue;
                if (minLod == -1) minLod = l;
                maxLod = l;
            }

            return true;
        }

        private void Add(IInstanceRenderer renderer, DetailLayer layer, int x, int z)
        {
            renderer.Add(layer, x, z);
            _added.Add(new Added { Renderer = renderer, Layer = layer, X = x, Z = z });
        }

        public void RemoveBuffersFromRenderers()
        {
            foreach (var added in _added)
                added.Renderer.Remove(added.Layer, added.X, added.Z);
            _added.Clear();
        }

        public void Dispose()
        {
            RemoveBuffersFromRenderers();
        }
    }
}
