using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif



namespace AmazingAssets.TerrainToMesh.Example
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class ExportMeshAndSplatmap : MonoBehaviour
    {
        public TerrainData terrainData;
        public int vertexCountHorizontal = 100;
        public int vertexCountVertical = 100;

        public bool terrainHasHoles = false;

        public bool createFallbackTextures = false;

        void Start()
        {            
            if (terrainData == null)
                return;

            //Create mesh
            Mesh mesh = terrainData.TerrainToMesh().ExportMesh(vertexCountHorizontal, vertexCountVertical, Normal.SampledFromHeightmap);
            this.GetComponent<MeshFilter>().sharedMesh = mesh;

            //Create splatmap material
            Material material = terrainData.TerrainToMesh().ExportSplatmapMaterial(terrainHasHoles);
            this.GetComponent<Renderer>().sharedMaterial = material;

            if (createFallbackTextures)
            {
                //Create basemap diffuse texture
                Texture2D mainTex = terrainData.TerrainToMesh().ExportBasemapDiffuseTexture(1024, terrainHasHoles, false);

                //Create basemap normal texture
                Texture2D bumpMap = terrainData.TerrainToMesh().ExportBasemapNormalTexture(1024, false);


                //Apply textures to material
                material.SetTexture(TerrainToMeshConstants.materailPropTextureMainTex, mainTex);
                material.SetTexture(TerrainToMeshConstants.materailPropTextureBumpMap, bumpMap);
            }
        }
    }
}
