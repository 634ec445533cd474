// Stand-in for UnityEngine.MeshFilter: the mesh a MeshRenderer draws.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;
        private bool m_Instanced;

        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Instanced = false; } }

        /// <summary>As in the engine, the first use of mesh gives this filter its own copy.</summary>
        public Mesh mesh
        {
            get
            {
                if (!m_Instanced && m_Mesh != null)
                {
                    m_Mesh = (Mesh)Instantiate(m_Mesh);
                    m_Instanced = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }
}
