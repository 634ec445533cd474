/*
 * Builds a mesh and matching basemap textures for one chunk of a terrain split into a 4x4 grid,
 * then shows them on this object. Start passes the same chunk counts and position index to every
 * export call, so the mesh and its textures cover the same area. It then creates a material from
 * the default shader and assigns the textures to it. Two helpers adjust that material for the
 * active render pipeline, and the second one runs only when holes are exported.
 */
using UnityEngine;

namespace AmazingAssets.TerrainToMesh.Example
{
    /// <summary>
    /// These required components make sure the MeshFilter and Renderer lookups in Start find a
    /// component.
    /// </summary>
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class ExportMeshAndBasemapByPositionIndex : MonoBehaviour
    {
        public int vertexCountHorizontal = 100;
        public int vertexCountVertical = 100;
        /// <summary>
        /// This single resolution is used for the diffuse, normal and mask textures.
        /// </summary>
        public int mapsResolution = 512;
        public TerrainData terrainData;
        /// <summary>
        /// This flag does two things: it asks the diffuse export to include holes, and it turns on
        /// alpha-test setup for the material.
        /// </summary>
        public bool exportHoles;

        //Export a different part of a terrain by changing position index. Chunk count for a terrain is 4x4
        [Header("Chunk count is 4x4")]
        [Range(0, 3)]
        public int positionX;        
        [Range(0, 3)]
        public int positionY;

        /// <summary>
        /// The chunk counts match the Range(0, 3) limits on positionX and positionY, so if they
        /// change, those ranges must change too. With a count of 4, index 3 is the last chunk on
        /// each axis.
        /// </summary>
        int xChunkCount = 4;
        int yChunkCount = 4;



        void Start()
        {
            // When no terrain is set, the mesh and material are left as they are.
            if (terrainData == null)
                return;

            // The mesh and texture exports are all given xChunkCount, yChunkCount, positionX and
            // positionY, so the textures line up with this chunk's mesh.
            Mesh mesh = TerrainToMeshExtension.TerrainToMesh(terrainData).ExportMesh(vertexCountHorizontal, vertexCountVertical, xChunkCount, yChunkCount, positionX, positionY, true, Normal.RecalculateNormalsSobel, null);
            GetComponent<MeshFilter>().sharedMesh = mesh;


            Texture2D exportedTexture = TerrainToMeshExtension.TerrainToMesh(terrainData).ExportBasemapDiffuseTexture(mapsResolution, xChunkCount, yChunkCount, positionX, positionY, exportHoles, false);
            Texture2D exportedBump = TerrainToMeshExtension.TerrainToMesh(terrainData).ExportBasemapNormalTexture(mapsResolution, xChunkCount, yChunkCount, positionX, positionY, false);
            // The mask stays null under the built-in pipeline, so the metallic-smoothness step
            // below is skipped there.
            Texture2D exportedMask = null;
            if (TerrainToMeshUtilities.GetCurrentRenderPipeline() != TerrainToMeshUtilities.RenderPipeline.BuiltInDefault)
            {
                exportedMask = TerrainToMeshExtension.TerrainToMesh(terrainData).ExportBasemapMaskTexture(mapsResolution, xChunkCount, yChunkCount, positionX, positionY, false);
            }


            #region Material/Shader

            string shaderName = TerrainToMeshConstants.shaderUnityDefault;
            string shaderPropTextureMain = TerrainToMeshConstants.materailPropTextureMainTex;
            string shaderPropTextureBump = TerrainToMeshConstants.materailPropTextureBumpMap;
            string shaderPropTextureMetallicSmoothness = TerrainToMeshConstants.materailPropTextureMetallicSmoothnessMap;

            Material mat = new Material(Shader.Find(shaderName));

            // The pipeline-specific properties are set before any textures are assigned. They only
            // change anything under HDRP.
            SetCutsomShaderProperties_MeshAndBasemap(mat);

            mat.SetTexture(shaderPropTextureMain, exportedTexture);

            // If the normal export returns null, neither the bump texture nor the _NORMALMAP
            // keyword is set.
            if (exportedBump != null)
            {
                mat.SetTexture(shaderPropTextureBump, exportedBump);
                mat.EnableKeyword("_NORMALMAP");
            }

            if (exportedMask != null)
            {
                mat.SetTexture(shaderPropTextureMetallicSmoothness, exportedMask);
                mat.EnableKeyword("_METALLICGLOSSMAP");
            }


            // Hole handling turns on alpha testing for the material. Without it, the holes carried
            // in the diffuse export would not be cut out.
            if (exportHoles)
            {
                SetCutsomShaderProperties_MeshHoles(mat);
            }

            GetComponent<Renderer>().sharedMaterial = mat;

            #endregion
        }










        void SetCutsomShaderProperties_MeshAndBasemap(Material targetMat)
        {
            // This code runs only under HDRP. Each float is written only if the shader declares
            // that property, so shaders without it are left unchanged.
            if (TerrainToMeshUtilities.GetCurrentRenderPipeline() == TerrainToMeshUtilities.RenderPipeline.HighDefinition)
            {
                if (targetMat.HasProperty("_DistortionSrcBlend"))
                {
                    targetMat.SetFloat("_DistortionSrcBlend", 1);
                }

                if (targetMat.HasProperty("_DistortionDstBlend"))
                {
                    targetMat.SetFloat("_DistortionDstBlend", 1);
                }

                if (targetMat.HasProperty("_DistortionBlurSrcBlend"))
                {
                    targetMat.SetFloat("_DistortionBlurSrcBlend", 1);
                }

                if (targetMat.HasProperty("_DistortionBlurDstBlend"))
                {
                    targetMat.SetFloat("_DistortionBlurDstBlend", 1);
                }

                if (targetMat.HasProperty("_StencilWriteMask"))
                {
                    targetMat.SetFloat("_StencilWriteMask", 6);
                }

                if (targetMat.HasProperty("_StencilRefGBuffer"))
                {
                    targetMat.SetFloat("_StencilRefGBuffer", 10);
                }

                if (targetMat.HasProperty("_StencilWriteMaskGBuffer"))
                {
                    targetMat.SetFloat("_StencilWriteMaskGBuffer", 14);
                }

                if (targetMat.HasProperty("_StencilRefDepth"))
                {
                    targetMat.SetFloat("_StencilRefDepth", 8);
                }

                if (targetMat.HasProperty("_StencilRefMV"))
                {
                    targetMat.SetFloat("_StencilRefMV", 40);
                }

                if (targetMat.HasProperty("_StencilWriteMaskMV"))
                {
                    targetMat.SetFloat("_StencilWriteMaskMV", 40);
                }

                if (targetMat.HasProperty("_ZTestDepthEqualForOpaque"))
                {
                    targetMat.SetFloat("_ZTestDepthEqualForOpaque", 3);
                }

                if (targetMat.HasProperty("_ZTestModeDistortion"))
                {
                    targetMat.SetFloat("_ZTestModeDistortion", 4);
                }

                // This keyword is enabled only in the HDRP branch. Other pipelines keep the
                // shader's default keywords.
                targetMat.EnableKeyword("_NORMALMAP_TANGENT_SPACE");
            }
        }
        void SetCutsomShaderProperties_MeshHoles(Material targetMat)
        {
            // The alpha-test keyword and render queue are set for every pipeline. The switch below
            // then adds each pipeline's own cutout setting, and any pipeline not listed gets only
            // these two changes.
            targetMat.EnableKeyword("_ALPHATEST_ON");

            targetMat.renderQueue = 2450;

            switch (TerrainToMeshUtilities.GetCurrentRenderPipeline())
            {
                case TerrainToMeshUtilities.RenderPipeline.BuiltInDefault:
                    {
                        // For the built-in pipeline, the blend mode goes through the _Mode float,
                        // but only if the shader has that property.
                        if (targetMat.HasProperty("_Mode"))
                        {
                            targetMat.SetFloat("_Mode", 1.0f);
                        }
                    }
                    break;

                case TerrainToMeshUtilities.RenderPipeline.Universal:
                    {
                        if (targetMat.HasProperty("_AlphaClip"))
                        {
                            targetMat.SetFloat("_AlphaClip", 1.0f);
                        }
                    }
                    break;

                case TerrainToMeshUtilities.RenderPipeline.HighDefinition:
                    {
                        // Under HDRP, the keyword is enabled only when it is not already on. The
                        // cutoff and GBuffer depth-test floats are then set only if the shader
                        // declares them.
                        if (!targetMat.IsKeywordEnabled("_DISABLE_SSR_TRANSPARENT"))
                        {
                            targetMat.EnableKeyword("_DISABLE_SSR_TRANSPARENT");
                        }

                        if (targetMat.HasProperty("_AlphaCutoffEnable"))
                        {
                            targetMat.SetFloat("_AlphaCutoffEnable", 1.0f);
                        }

                        if (targetMat.HasProperty("_ZTestGBuffer"))
                        {
                            targetMat.SetFloat("_ZTestGBuffer", 3.0f);
                        }
                    }
                    break;
            }
        }
    }
}
