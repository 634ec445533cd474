// Stand-in for UnityEngine.LODGroup: holds the levels of detail of an object.
namespace UnityEngine
{
    public class LODGroup : Component
    {
        private LOD[] m_LODs = new LOD[0];

        public int lodCount => m_LODs.Length;

        public LOD[] GetLODs() => (LOD[])m_LODs.Clone();

        public void SetLODs(LOD[] lods) => m_LODs = (LOD[])(lods ?? new LOD[0]).Clone();
    }
}
