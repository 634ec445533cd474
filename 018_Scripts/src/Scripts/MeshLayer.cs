/*
 * Copies the renderer's GameObject layer and marks itself dirty when it changes; it contributes 0
 * to the hash and needs no rebuild.
 */
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// Mesh layer
    /// </summary>
    public class MeshLayer : MeshProperty
    {
        /// <summary>
        /// The layer
        /// </summary>
        public int Layer
        {
            get => _layer;
            set
            {
                if (value != _layer)
                {
                    _layer = value;
                    SetDirty();
                }
            }
        }
        private int _layer;
        public override bool RequiresRebuild => false;
        public override int Hash => 0;
        public override void Dispose() { }

        public override void Refresh(TerrainDetail terrainDetail, UnityEngine.MeshRenderer meshRenderer, TerrainDetail.Settings settings)
        {
            // Clearing IsDirty first means it is set again only if the layer differs from the one
            // stored at the last Refresh.
            IsDirty = false;
            Layer = meshRenderer.gameObject.layer;
        }
    }
}
