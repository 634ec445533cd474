/*
 * On start, builds a mesh from the assigned terrain data for this object's MeshFilter and gives it
 * a new material from a default shader. It then spawns one prefab instance per exported tree
 * position, parented to this object. The tree and mesh exports use the same vertex counts.
 */
using UnityEngine;

namespace AmazingAssets.TerrainToMesh.Example
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class ExportTrees : MonoBehaviour
    {
        public TerrainData terrainData;


        public int vertexCountHorizontal = 100;


        public int vertexCountVertical = 100;

        void Start()
        {
            // Without terrain data nothing is built, and the object keeps whatever mesh it already
            // had.
            if (terrainData == null)
                return;
            
            //Mesh
            Mesh mesh = terrainData.TerrainToMesh().ExportMesh(vertexCountHorizontal, vertexCountVertical);
            GetComponent<MeshFilter>().sharedMesh = mesh;

            //Material
            Material newMaterial = new Material(Shader.Find(TerrainToMeshConstants.shaderUnityDefault));
            GetComponent<Renderer>().sharedMaterial = newMaterial;


            //Trees
            TreePrototypesData[] trees = terrainData.TerrainToMesh().ExportTreeData(vertexCountHorizontal, vertexCountVertical);
            for (int t = 0; t < trees.Length; t++)
            {
                for (int i = 0; i < trees[t].position.Count; i++)
                {
                    GameObject treeObject = Instantiate(trees[t].prefab);

                    treeObject.transform.position = trees[t].position[i];
                    // Scale is read by the same index as position, so each prototype's scale list
                    // must be at least as long as its position list.
                    treeObject.transform.localScale = trees[t].scale[i];

                    // Passing false keeps the position and scale just set as local values, so the
                    // trees move with this object.
                    treeObject.transform.SetParent(this.gameObject.transform, false);
                }
            }
        }
    }
}
