// Stand-in for UnityEngine.SkinnedMeshRenderer: a renderer of a skinned mesh. No bones move here, so the baked mesh
// is the shared mesh as it stands.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        public void BakeMesh(Mesh mesh)
        {
            mesh.Clear();
            if (sharedMesh == null) return;
            mesh.vertices = sharedMesh.vertices;
            mesh.normals = sharedMesh.normals;
            mesh.triangles = sharedMesh.triangles;
        }
    }
}
