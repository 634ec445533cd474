/*
 * Builds a hidden, inactive grass template from Unity's built-in quad, and creates or refreshes
 * grass materials for it. CreateGrassMesh clones the quad mesh, moves its base to y = 0 and adds a
 * copy turned 90 degrees to form a cross. It then writes vertex colors whose layout depends on the
 * material's shader name. CreateGrassMaterial either clones a given material or builds one from
 * the first grass shader it finds, then puts the texture into whichever texture slots the shader
 * declares. Every created object goes into _managedResources, and Dispose destroys them all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using BrisaFen.Nature;
using BrisaFen.ShaderX.Materials;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// Creates a prefab for grass and sets up the grass material
    /// </summary>
    public class MeshGenerator : IDisposable
    {
        /// <summary>
        /// Destroys all resources created by this generator
        /// </summary>
        public void Dispose()
        {
            foreach (var resource in _managedResources)
                if (resource != null)
                    UnityEngine.Object.DestroyImmediate(resource);

            // Emptying the list lets the generator be reused, and makes a second Dispose do
            // nothing.
            _managedResources.Clear();
        }

        /// <summary>
        /// Generates a grass mesh
        /// </summary>
        /// <param name="material">The material to use</param>
        /// <param name="shadowCasting">The shadow casting mode</param>
        /// <param name="normalsUp">Whether to use the up or perpendicular normals</param>
        /// <returns>The mesh renderer</returns>
        public GameObject CreateGrassMesh(Material material, ShadowCastingMode shadowCasting, bool normalsUp)
        {
            var renderDoubleSided = true;

            //Spawn a quad from the legacy built-in objects
            var meshRenderer = GameObject.CreatePrimitive(PrimitiveType.Quad);
            {
                meshRenderer.name = "Generated Grass Mesh";
                // HideAndDontSave keeps the template out of the hierarchy and out of saved scenes,
                // and SetActive(false) stops the template itself from rendering.
                meshRenderer.hideFlags = HideFlags.HideAndDontSave;
                meshRenderer.SetActive(false);

                // The quad primitive comes with a collider that grass doesn't use;
                // DestroyImmediate removes it now rather than at the end of the frame.
                UnityEngine.Object.DestroyImmediate(meshRenderer.GetComponent<Collider>());

                var renderer = meshRenderer.GetComponent<MeshRenderer>();
                {
                    renderer.shadowCastingMode = shadowCasting;
                    renderer.receiveShadows = true;
                    renderer.sharedMaterial = material;

                    renderer.lightProbeUsage = LightProbeUsage.Off;
                }

                //Create clone (cannot be linked to built-in mesh) with flipped normals
                var meshFilter = meshRenderer.GetComponent<MeshFilter>();
                // Instantiate makes a separate mesh, so the edits below leave the built-in quad
                // untouched for every other quad primitive.
                var mesh = UnityEngine.Object.Instantiate(meshFilter.sharedMesh);
                {
                    var triangles = mesh.triangles;
                    var normals = mesh.normals;
                    var uv = mesh.uv;

                    // Every normal gets one direction: straight up, which lights the blade like a
                    // flat horizontal surface, or Vector3.back, the direction the built-in quad
                    // faces.
                    if (normalsUp)
                    {
                        for (var a = 0; a < normals.Length; a++)
                            normals[a] = Vector3.up;
                    }
                    else
                    {
                        for (var a = 0; a < normals.Length; a++)
                            normals[a] = Vector3.back;
                    }

                    // The built-in quad spans -0.5 to 0.5, so adding 0.5 to y moves it to 0..1 and
                    // puts the pivot at the bottom edge; the vertex colors below rely on y running
                    // from 0 at the base to 1 at the tip.
                    var vertices = mesh.vertices;
                    for (var a = 0; a < vertices.Length; a++)
                        vertices[a] = new Vector3(vertices[a].x,
                                                  vertices[a].y + 0.5f,
                                                  vertices[a].z);

                    if (renderDoubleSided == true)
                    {
                        // Each array doubles: the first half keeps the original quad and the
                        // second half holds a copy turned 90 degrees around Y. For the 4-vertex,
                        // 6-index quad this gives 8 vertices and 12 indices.
                        var vertices_ = new Vector3[vertices.Length * 2];
                        var normals_ = new Vector3[vertices.Length * 2];
                        var triangles_ = new int[triangles.Length * 2];
                        var uv_ = new Vector2[uv.Length * 2];

                        System.Array.Copy(vertices, vertices_, vertices.Length);
                        System.Array.Copy(normals, normals_, normals.Length);
                        System.Array.Copy(triangles, triangles_, triangles.Length);
                        System.Array.Copy(uv, uv_, uv.Length);
                        System.Array.Copy(uv, 0, uv_, uv.Length, uv.Length);

                        for (var a = 0; a < vertices.Length; a++)
                            vertices_[a + vertices.Length] = Quaternion.Euler(0, 90, 0) * vertices[a];
                        if (normalsUp)
                        {
                            for (var a = normals.Length; a < normals_.Length; a++)
                                normals_[a] = Vector3.up;
                        }
                        else
                        {
                            // Vector3.left is Vector3.back turned 90 degrees around Y, which
                            // matches the rotated copy.
                            for (var a = normals.Length; a < normals_.Length; a++)
                                normals_[a] = Vector3.left;
                        }
                        // Copied indices are shifted by the original vertex count so they address
                        // the second half; with 4 original vertices, index 2 becomes 6.
                        for (var a = 0; a < triangles.Length; a++)
                            triangles_[a + triangles.Length] = triangles[a] + vertices.Length;

                        vertices = vertices_;
                        normals = normals_;
                        triangles = triangles_;
                        uv = uv_;
                    }

                    var colors = new Color[vertices.Length];

                    var shaderName = material.shader.name;
                    // For these shaders the height goes into alpha, clamped to at least 0.01, so
                    // the base gets 0.01 and the tip 1. Matching is by substring, so any shader
                    // name containing either text takes this branch.
                    if (shaderName.Contains("Open World Nature/Grass") ||
                        shaderName.Contains("Nature Shaders"))
                    {
                        for (var a = 0; a < colors.Length; a++)
                            colors[a] = new Color(1, 1, 1, Mathf.Max(vertices[a].y, 0.01f));
                    }
                    else if (shaderName.Equals("Universal Render Pipeline/Nature/Stylized Grass"))
                    {
                        for (var a = 0; a < colors.Length; a++)
                            colors[a] = new Color(vertices[a].y, 1, 1, 1);
                    }
                    else
                    {
                        for (var a = 0; a < colors.Length; a++)
                            colors[a] = new Color(1, 1, 1, 1);
                    }

                    // Vertices are assigned before triangles because Unity rejects triangle
                    // indices beyond the current vertex count, which the doubled indices would
                    // exceed against the old 4 vertices.
                    mesh.vertices = vertices;
                    mesh.normals = normals;
                    mesh.triangles = triangles;
                    mesh.uv = uv;
                    mesh.colors = colors;

                    // Bounds are recalculated after the vertex shift. Tangents are derived from
                    // the normals and UVs set just above, so they must come after them.
                    mesh.RecalculateBounds();
                    mesh.RecalculateTangents();
                    // UploadMeshData(true) frees the CPU-side copy and makes the mesh unreadable,
                    // so scripts can't read or edit its vertex data after this.
                    mesh.UploadMeshData(true);

                    meshFilter.mesh = mesh;

                }
            }

            // The cloned mesh is tracked on its own because destroying the GameObject does not
            // destroy the mesh it references.
            _managedResources.Add(meshRenderer);
            _managedResources.Add(meshRenderer.GetComponent<MeshFilter>().sharedMesh);

            return meshRenderer;
        }

        /// <summary>
        /// Creates the grass material
        /// </summary>
        /// <param name="texture">The texture of the grass</param>
        /// <param name="sourceMaterial">The material to clone</param>
        /// <param name="materialSettings"></param>
        /// <returns></returns>
        public Material CreateGrassMaterial(Texture2D texture, Material sourceMaterial, MaterialSettings materialSettings)
        {
            Material material = null;

            // A given source material is copied as it is, so materialSettings is used only on the
            // shader-lookup path.
            if (sourceMaterial != null)
            {
                material = new Material(sourceMaterial)
                {
                    enableInstancing = true,
                    hideFlags = HideFlags.HideAndDontSave
                };
                FixMaskMap(material);
            }
            else
            {
                // Each shader name is tried in turn and the first one found is kept, so this order
                // decides which variant wins when several are present.
                var grassShader = Shader.Find("Nature Shaders/Grass") ??
                            Shader.Find("Universal Render Pipeline/Nature Shaders/Grass") ??
                            Shader.Find("HDRP/Nature Shaders/Grass") ??
                            Shader.Find("Nature Shaders Essentials/Grass") ??
                            Shader.Find("Universal Render Pipeline/Nature Shaders Essentials/Grass") ??
                            Shader.Find("HDRP/Nature Shaders Essentials/Grass");
                // If none of the shaders is found, this throws instead of returning a material.
                if (grassShader == null)
                    throw new NullReferenceException("Could not find \"Nature Shaders/Grass\" shader. Please check to make sure this shader is imported in the project.");

                material = new Material(grassShader)
                {
                    enableInstancing = true,
                    hideFlags = HideFlags.HideAndDontSave
                };
                SetupMaterial(material,
                              materialSettings);
            }

            _managedResources.Add(material);

            // Pipelines name the main texture differently, so the texture is written to every one
            // of these slots that the shader has; slots it lacks are skipped.
            if (material.HasProperty("_MainTex"))
                material.SetTexture("_MainTex",
                                    texture);
            if (material.HasProperty("_Albedo"))
                material.SetTexture("_Albedo",
                                    texture);
            if (material.HasProperty("_BaseMap"))
                material.SetTexture("_BaseMap",
                                    texture);
            if (material.HasProperty("_BaseColorMap"))
                material.SetTexture("_BaseColorMap",
                                    texture);
            if (material.HasProperty("_MainAlbedoTex"))
                material.SetTexture("_MainAlbedoTex",
                                    texture);

            return material;
        }

        /// <summary>
        /// Refreshes the material
        /// </summary>
        /// <param name="material">The last known grass material</param>
        /// <param name="texture">The texture to use</param>
        /// <param name="sourceMaterial">The material to clone</param>
        public void RefreshMaterial(Material material, Texture2D texture, Material sourceMaterial)
        {
            // CopyPropertiesFromMaterial overwrites every property, textures included, so the
            // texture is set again afterwards to replace the source's. With a null source, only
            // the texture changes.
            if (sourceMaterial != null)
                material.CopyPropertiesFromMaterial(sourceMaterial);
            if (material.HasProperty("_MainTex"))
                material.SetTexture("_MainTex",
                                    texture);
            if (material.HasProperty("_Albedo"))
                material.SetTexture("_Albedo",
                                    texture);
            if (material.HasProperty("_BaseMap"))
                material.SetTexture("_BaseMap",
                                    texture);
            if (material.HasProperty("_BaseColorMap"))
                material.SetTexture("_BaseColorMap",
                                    texture);
            if (material.HasProperty("_MainAlbedoTex"))
                material.SetTexture("_MainAlbedoTex",
                                    texture);
        }


        #region Implementation

        /// <summary>
        /// Every object this generator creates: the templates, their cloned meshes, the materials
        /// and the default mask maps. Dispose destroys them in one pass.
        /// </summary>
        private List<UnityEngine.Object> _managedResources = new List<UnityEngine.Object>();

        public struct MaterialSettings
        {
            public float VertexNormalStrength;
            public bool FlipNormals;
            public bool SpecularHighlights;
            public bool Translucency;
        }

        /// <summary>
        /// Resets shader properties to default values
        /// </summary>
        private void SetupMaterial(Material material, MaterialSettings materialSettings)
        {
            // FlipNormals drives both the double-sided normal mode and the glossiness: 0.15 when
            // flipped and 0.05 otherwise.
            var natureMaterial = new NatureMaterial(material)
            {
                AlphaTest = true,
                AlphaTestThreshold = 0.5f,
                DoubleSided = true,
                DoubleSidedNormalMode = materialSettings.FlipNormals
                                    ? LitMaterial.DoubleSidedNormals.Flip
                                    : LitMaterial.DoubleSidedNormals.None,
                Glossiness = materialSettings.FlipNormals
                         ? 0.15f
                         : 0.05f,
                Lighting = NatureMaterial.LightingQuality.Full,
                NatureRendererControlsDistance = true,
                Overlay = false,

                RecalculateWindNormals = .5f,

                Translucency = materialSettings.Translucency,
                TranslucencyStrength = 1f,
                TranslucencyAmbient = 0.5f,
                VertexNormalStrength = materialSettings.VertexNormalStrength,
                SpecularHighlights = materialSettings.SpecularHighlights,
                Wind = NatureMaterial.WindMode.Global,

                TranslucencyBlendMode = NatureMaterial.BlendMode.Off,
                SurfaceMap = LitMaterial.SurfaceMapMethod.MainTex
            };

            // required for HDRP
            material.SetFloat("_DiffusionProfileHash", 3.56481743f);
            material.SetColor("_DiffusionProfileAsset", new Color(2.28889258E+38f,
                                                                  1.23893578E-26f,
                                                                  7.69327E-37f,
                                                                  0.000182204267f));
            // Validate is called last, after every property above and both HDRP values have been
            // written.
            natureMaterial.Validate(true);
        }

        /// <summary>
        /// Only an existing but empty _MaskMap slot is filled, and an assigned mask map is left
        /// alone. Each fill creates a new texture.
        /// </summary>
        private void FixMaskMap(Material material)
        {
            // masked map cannot be null for LWRP
            if (material.HasProperty("_MaskMap") && material.GetTexture("_MaskMap") == null)
                material.SetTexture("_MaskMap",
                                    CreateDefaultMaskMap());
        }

        private Texture CreateDefaultMaskMap()
        {
            // Apply(true, true) updates the mipmaps and then releases the CPU copy, so the 1x1
            // texture becomes unreadable.
            var tex = new Texture2D(1,
                                    1);
            tex.name = "Default Mask Map";
            tex.SetPixels(new[] { new Color(0, 1, 0, .1f) });//foliage mask map config for gloss
            tex.Apply(true,
                      true);
            tex.hideFlags = HideFlags.HideAndDontSave;

            _managedResources.Add(tex);

            return tex;
        }

        #endregion
    }
}
