/*
 * Reads the shared mesh from the renderer's MeshFilter, caching that filter per renderer, and uses
 * the mesh's instance ID as its hash.
 */
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// Mesh data
    /// </summary>
    public class MeshData : MeshProperty
    {
        /// <summary>
        /// The mesh of the mesh filter
        /// </summary>
        public Mesh Mesh
        {
            get => _mesh;
            set
            {
                if (value != _mesh)
                {
                    _mesh = value;
                    SetDirty();
                }
            }
        }
        private Mesh _mesh;
        public override bool RequiresRebuild => false;
        public override void Dispose() { }

        public override void Refresh(TerrainDetail terrainDetail, UnityEngine.MeshRenderer meshRenderer, TerrainDetail.Settings settings)
        {
            // The cached filter is dropped whenever a different or destroyed renderer is passed,
            // so the filter is looked up again below.
            if (_cachedMeshRenderer == null || _cachedMeshRenderer != meshRenderer)
            {
                _cachedMeshRenderer = meshRenderer;
                _cachedMeshFilter = null;
            }
            if (_cachedMeshFilter == null)
                _cachedMeshFilter = meshRenderer.GetComponent<MeshFilter>();

            // Both checks throw before IsDirty is cleared, so a failed Refresh leaves Mesh, Hash
            // and the dirty flag as they were.
            if (_cachedMeshFilter == null)
                throw new MeshFilterNullException();
            if (_cachedMeshFilter.sharedMesh == null)
                throw new MeshNullException();

            IsDirty = false;

            Mesh = _cachedMeshFilter.sharedMesh;
            _instanceId = Mesh.GetInstanceID();
        }

        /// <summary>
        /// Gets the hash
        /// </summary>
        public override int Hash => _instanceId;
        private int _instanceId;
        private MeshRenderer _cachedMeshRenderer;
        private MeshFilter _cachedMeshFilter;
    }
}
