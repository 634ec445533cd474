/*
 * Records a mesh renderer's world-space bounds and marks itself dirty when they change; it
 * contributes 0 to the hash and needs no rebuild.
 */
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// Mesh bounds
    /// </summary>
    public class MeshBounds : MeshProperty
    {
        /// <summary>
        /// The bounds
        /// </summary>
        public Bounds Bounds
        {
            get => _bounds;
            set
            {
                if (value != _bounds)
                {
                    _bounds = value;
                    SetDirty();
                }
            }
        }
        private Bounds _bounds;
        public override bool RequiresRebuild => false;
        public override int Hash => 0;
        public override void Dispose() { }

        public override void Refresh(TerrainDetail terrainDetail, UnityEngine.MeshRenderer meshRenderer, TerrainDetail.Settings settings)
        {
            IsDirty = false;

            // IsDirty is cleared first, so it ends true only if the bounds changed since the last
            // Refresh.
            Bounds = meshRenderer.bounds;
        }
    }
}
