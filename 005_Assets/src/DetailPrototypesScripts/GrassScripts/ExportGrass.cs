/*
 * Builds a heightmap mesh from the TerrainData asset onto this object at Start, then builds grass
 * from the terrain's detail prototypes. For each prototype it creates a child holding one randomly
 * rotated quad object per exported position. It passes that child to CombineGameObjects and tints
 * every returned mesh's vertex colors between the prototype's dry and healthy colors. The two grid
 * fields size both the heightmap export and the grass export.
 */
using UnityEngine;

namespace AmazingAssets.TerrainToMesh.Example
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class ExportGrass : MonoBehaviour
    {
        public TerrainData terrainData;
		public int vertexCountHorizontal = 100;
		public int vertexCountVertical = 100;

		void Start()
        {
			// Without terrain data nothing is built, neither the terrain mesh nor the grass.
			if (terrainData == null)
				return;


			//Export terrain heightmap mesh
			Mesh mesh = TerrainToMeshExtension.TerrainToMesh(terrainData).ExportMesh(vertexCountHorizontal, vertexCountVertical, Normal.CalculateFromTerrain, null);
			GetComponent<MeshFilter>().sharedMesh = mesh;

			//Create and apply material
			Material material = new Material(Shader.Find(TerrainToMeshConstants.shaderUnityDefault));
			GetComponent<Renderer>().sharedMaterial = material;		


            //Export grass detail meshes
            DetailPrototypesData[] detailPrototypesData = TerrainToMeshExtension.TerrainToMesh(terrainData).ExportGrassData(vertexCountHorizontal, vertexCountVertical, 1, 1, 8, 1f);

            // One quad mesh is shared by every grass instance, so instances differ only by their
            // transforms.
            Mesh quadMesh = TerrainToMeshUtilities.CreateGrassMesh(1);

            Shader shader = Shader.Find(TerrainToMeshConstants.shaderGrass);
            string mainTextureProperty = TerrainToMeshConstants.materailPropTextureMainTex;

            for (int dp = 0; dp < detailPrototypesData.Length; dp++)
            {
                GameObject go = new GameObject("Grass");
                go.transform.SetParent(this.gameObject.transform, false);


                // One material per prototype is shared by all of that prototype's instances and by
                // its combined meshes.
                Material grassMaterial = new Material(shader);
                grassMaterial.SetTexture(mainTextureProperty, detailPrototypesData[dp].detailPrototype.prototypeTexture);

                for (int i = 0; i < detailPrototypesData[dp].position.Count; i++)
                {
                    GameObject go2 = new GameObject("Grass");
                    go2.AddComponent<MeshFilter>().sharedMesh = quadMesh;
                    go2.AddComponent<MeshRenderer>().sharedMaterial = grassMaterial;
                    go2.transform.SetParent(go.transform, true);

                    // Position and scale use the same index, so the scale list must have at least
                    // as many entries as the position list.
                    go2.transform.localPosition = detailPrototypesData[dp].position[i];
                    // Each quad gets a random yaw between 0 and 360 degrees around Y.
                    go2.transform.localRotation = Quaternion.Euler(0, UnityEngine.Random.value * 360.0f, 0);
                    go2.transform.localScale = detailPrototypesData[dp].scale[i];
                }


                Mesh[] detailPrototypeMesh = TerrainToMeshUtilities.CombineGameObjects(go, grassMaterial, "Grass", detailPrototypesData[dp].detailPrototype.prototypeTexture.name, UnityEngine.Rendering.IndexFormat.UInt16);
                for (int i = 0; i < detailPrototypeMesh.Length; i++)
                {
                    //Color-based editing should be done to meshes of same shader 
                    AdjustMeshColorToTerrainColors(detailPrototypeMesh[i], detailPrototypesData[dp].detailPrototype);
                }
            }
        }








        //Editin mesh colors
        void AdjustMeshColorToTerrainColors(Mesh mesh, UnityEngine.DetailPrototype detailPrototypes)
        {
            // Unity's mesh array getters return copies, so the edited colors only take effect once
            // they are assigned back at the end.
            Vector3[] meshVertices = mesh.vertices;
            Color[] meshColors = mesh.colors;



            Color healthyColor = detailPrototypes.healthyColor;
            // Alpha is forced to 1 so the multiply below leaves each vertex's existing alpha
            // unchanged.
            healthyColor.a = 1;

            Color dryColor = detailPrototypes.dryColor;
            dryColor.a = 1;



            for (int i = 0; i < meshVertices.Length; i++)
            {
                float perlinNoise = Mathf.PerlinNoise(meshVertices[i].x * detailPrototypes.noiseSpread, meshVertices[i].z * detailPrototypes.noiseSpread);
                // Noise 0 gives dryColor, 1 gives healthyColor and 0.5 gives their midpoint, each
                // multiplied into the current vertex color.
                meshColors[i] *= Color.Lerp(dryColor, healthyColor, perlinNoise);
            }

            mesh.colors = meshColors;
        }
    }
}
