/*
 * Provides a lazily created global DetailLayerPool whose Create just constructs a new DetailLayer
 * on each call, reusing nothing.
 */
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    internal class DetailLayerPool
    {
        private static DetailLayerPool _global; 
        public static DetailLayerPool Global => _global ?? (_global = new DetailLayerPool());

        public DetailLayer Create(TerrainDetail terrainDetail, Cell cell, bool compress)
        {
            return new DetailLayer(terrainDetail, cell, compress);
        }
    }
}
