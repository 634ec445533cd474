// Stand-in for UnityEngine.Renderer: materials, visibility and world bounds (nothing is drawn).
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_SharedMaterials = new Material[0];
        private bool m_MaterialsInstanced;

        private MaterialPropertyBlock m_PropertyBlock;
        public void SetPropertyBlock(MaterialPropertyBlock properties) => m_PropertyBlock = properties;
        public void GetPropertyBlock(MaterialPropertyBlock dest) { }
        public bool enabled { get; set; } = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int lightmapIndex { get; set; } = -1;
        public int sortingOrder { get; set; }
        public bool allowOcclusionWhenDynamic { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

        public void GetSharedMaterials(System.Collections.Generic.List<Material> materials) { materials.Clear(); materials.AddRange(m_SharedMaterials); }

        public Material sharedMaterial
        {
            get => m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null;
            set { if (m_SharedMaterials.Length == 0) m_SharedMaterials = new Material[1]; else m_SharedMaterials = (Material[])m_SharedMaterials.Clone(); m_SharedMaterials[0] = value; }
        }

        public Material[] sharedMaterials { get => (Material[])m_SharedMaterials.Clone(); set => m_SharedMaterials = (Material[])(value ?? new Material[0]).Clone(); }

        /// <summary>As in the engine, the first use of material(s) gives this renderer its own copies.</summary>
        public Material material
        {
            get { InstanceMaterials(); return sharedMaterial; }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get { InstanceMaterials(); return sharedMaterials; }
            set => sharedMaterials = value;
        }

        private void InstanceMaterials()
        {
            if (m_MaterialsInstanced) return;
            m_MaterialsInstanced = true;
            m_SharedMaterials = m_SharedMaterials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
        }

        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                var local = mesh.bounds;
                var m = transform.localToWorldMatrix;
                var result = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                for (var i = 0; i < 8; i++)
                {
                    var corner = local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    result.Encapsulate(m.MultiplyPoint3x4(corner));
                }
                return result;
            }
        }
    }
}
