/*
 * On start, builds a mesh from the assigned terrain data on a grid of the given vertex counts,
 * with normals computed from heights. It then gives that mesh and a new material using the default
 * shader to this object's mesh filter and renderer.
 */
using UnityEngine;


namespace AmazingAssets.TerrainToMesh.Example
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class ExportMesh : MonoBehaviour
    {
        public UnityEngine.TerrainData terrainData = null;
        public int vertexCountHorizontal = 100;
        public int vertexCountVertical = 100;


        void Start()
        {
            // Without terrain data nothing is built, and the mesh filter and renderer keep
            // whatever they already hold.
            if (terrainData == null)
                return;

            //Create mesh from terrain data
            Mesh terrainMesh = terrainData.TerrainToMesh().ExportMesh(vertexCountHorizontal, vertexCountVertical, Normal.CalculateFromHeights, null);
            GetComponent<MeshFilter>().sharedMesh = terrainMesh;

            //Add material to renderer
            Material terrainMaterial = new Material(UnityEngine.Shader.Find(TerrainToMeshConstants.shaderUnityDefault));
            GetComponent<Renderer>().sharedMaterial = terrainMaterial;
        }
    }
}
