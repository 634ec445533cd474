/*
 * Registers this object's mesh with AutoCombiner while it is enabled and unregisters it when
 * disabled. The combiner tells it through CombinedStateChanged when its geometry is drawn by a
 * combined mesh, and it hides its own MeshRenderer for that time. It also overrides two
 * ConstructionPhase hooks. One returns the renderer's world-space extent along the axis chosen by
 * AnimationType. The other writes ObjectTimeUV into every vertex of the shared mesh's fourth UV
 * channel.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace WelmeTor.UnityApp.Bridge
{
    public class AutoCombineRenderProxy : ConstructionPhase, AutoCombiner.ICombinedStateChange
    {
        private AutoCombiner.ManagedMeshInstanceHandle _handle;
        private MeshFilter _meshFilter;
        private MeshRenderer _meshRenderer;
        /// <summary>
        /// Cached lazily; Unity's overloaded null check also treats a destroyed component as null,
        /// so GetComponent runs again in that case.
        /// </summary>
        public MeshFilter MeshFilter => _meshFilter != null ? _meshFilter : _meshFilter = GetComponent<MeshFilter>();
        public MeshRenderer MeshRenderer => _meshRenderer != null ? _meshRenderer : _meshRenderer = GetComponent<MeshRenderer>();

        protected virtual void OnEnable()
        {
            // If no AutoCombiner is enabled yet, the handle is parked and its remove stays null
            // until the combiner registers it, which is why OnDisable uses ?.Invoke.
            _handle = AutoCombiner.AddInstance(this);
        }

        protected virtual void OnDisable()
        {
            if (_handle == null)
            {
                return;
            }

            _handle.remove?.Invoke();
            _handle = null;
        }

        void AutoCombiner.ICombinedStateChange.CombinedStateChanged(bool isCombined)
        {
            MeshRenderer.enabled = !isCombined;
        }

        protected override Vector2 CalculateBounds()
        {
            var bounds = MeshRenderer.bounds;
            if (AnimationType == AnimationType.X)
            {
                return new Vector2(bounds.min.x, bounds.max.x);
            }
            
            if (AnimationType == AnimationType.Y)
            {
                return new Vector2(bounds.min.y, bounds.max.y);
            }
            
            if (AnimationType == AnimationType.Z)
            {
                return new Vector2(bounds.min.z, bounds.max.z);
            }

            // Any other AnimationType yields (0, 0).
            return Vector2.zero;
        }

        protected override void OnUVChanged()
        {
            var mesh = MeshFilter.sharedMesh;
            var uvs = new Vector2[mesh.vertexCount];
            for (var i = 0; i < uvs.Length; i++)
            {
                uvs[i] = ObjectTimeUV;
            }

            // Writes to the shared mesh, so every object using this mesh sees the change; channel
            // 3 is the one ProcessMeshDataJob copies into combined meshes.
            mesh.uv4 = uvs;
        }
    }
}
