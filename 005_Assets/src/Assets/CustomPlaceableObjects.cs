/*
 * Builds placeable objects at runtime from folders on disk and registers them in the
 * create-and-place library. For each folder, BuildGameObject takes the object's name from the
 * manifest, turns the SQLite material table in data.vrc into Unity materials, and reads meshes and
 * instance transforms from the binary geometry.vrc. The instance objects are grouped by material
 * id, which is the key used to attach the matching material or a shared fallback. The model is
 * then offset so its bounds sit centred on the pivot, stored under "Custom/<name>", parented under
 * the library's "Custom" child and deactivated.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;
using MaterialTable = WelmeTor.Format.Resources.MaterialTable;
using UnityEngine;
using WelmeTor.FileStream;
using WelmeTor.FileStream.MaterialConverter;
using WelmeTor.Format;
using WelmeTor.Format.Util;
using WelmeTor.Viewer;
using Material = UnityEngine.Material;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

#endregion

namespace WelmeTor.UnityApp {
    public class CustomPlaceableObjects {
        /// <summary>
        /// Lazily created fallback material; it is given to renderers whose material id has no
        /// built material, and it is copied as the starting point for every built material.
        /// </summary>
        static Material _defaultMat;
        static Material GetDefaultMat ()
        {
            if (_defaultMat != null)
            {
                return _defaultMat;
            }

            _defaultMat = new Material(Shader.Find("Standard"));

            return _defaultMat;
        }
        /// <summary>
        /// One try wraps the whole loop, so an exception in one folder is logged and also stops the
        /// folders after it from being built; nothing is rethrown.
        /// </summary>
        public static void BuildObjects (List<string> customObjectsFolderPath) {
            try {
                foreach (var item in customObjectsFolderPath) {
                    Debug.Log (string.Format ("[{0}] Building {1}", typeof (CustomPlaceableObjects), item));
                    BuildGameObject (item);
                }
            } catch (Exception ex) {
                Debug.Log (string.Format ("[{0}] {1}\n{2}", typeof (CustomPlaceableObjects), ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Only the immediate subdirectories of the root are built, each as one object; error
        /// handling matches the list overload.
        /// </summary>
        public static void BuildObjects (string customObjectsRootFolderPath) {
            try {
                string[] filePaths = Directory.GetDirectories (customObjectsRootFolderPath, "*", SearchOption.TopDirectoryOnly);
                foreach (var item in filePaths) {
                    Debug.Log (string.Format ("[{0}] Building {1}", typeof (CustomPlaceableObjects), item));
                    BuildGameObject (item);
                }
            } catch (Exception ex) {
                Debug.Log (string.Format ("[{0}] {1}\n{2}", typeof (CustomPlaceableObjects), ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// A folder must hold geometry.vrc, data.vrc (an SQLite database) and an assets subfolder
        /// with textures. goItem is the registered root, and goChild is an inner node used only to
        /// carry the centring offset.
        /// </summary>
        private static void BuildGameObject (string vrcFolder) {
            string geometryPath = Path.Combine (vrcFolder, "geometry.vrc");
            string materialPath = Path.Combine (vrcFolder, "data.vrc");
            string assetPath = Path.Combine (vrcFolder, "assets");
            var goItem = new GameObject ();
            var goChild = new GameObject ();
            goChild.transform.SetParent (goItem.transform, false);
            var manifest = GlobalData.GetManifest (vrcFolder, false);
            // The name is the manifest file name up to its first dot, so "chair.v2.vrc" gives
            // "chair".
            goItem.name = manifest.FileName.Split (new char[] { '.' }) [0];
            var materials = BuildMaterials (materialPath, assetPath);
            var geometry = BuildGeometries (geometryPath);
            // Each geometry value is a parent holding instance objects that already have
            // MeshFilters; renderers are added here because the materials are only known at this
            // point.
            foreach (var item in geometry) {
                var compoundRenderer = item.Value.GetComponentsInChildren<MeshFilter> ();
                foreach (var child in compoundRenderer) {
                    var meshRenderer = child.gameObject.AddComponent<MeshRenderer> ();
                    Material mat;
                    meshRenderer.sharedMaterial = materials.TryGetValue (item.Key, out mat) ? mat : GetDefaultMat ();
                }
                // worldPositionStays is true, so each instance keeps the transform read from the
                // file.
                item.Value.transform.SetParent (goChild.transform, true);
            }
            var objLibrary = goItem.AddComponent<ObjectLibraryItem> ();
            objLibrary.PreviewOnly = false;
            objLibrary.MainPrefab = goItem;

            // Nullable so the first renderer seeds the bounds; Bounds is a struct, so Encapsulate
            // runs on a copy that is then stored back.
            var combinedBounds = (Bounds?)null;
            foreach (var renderer in goItem.GetComponentsInChildren<MeshRenderer> ()) {
                if (combinedBounds == null) {
                    combinedBounds = renderer.bounds;
                } else {
                    Bounds b = combinedBounds.Value;
                    b.Encapsulate (renderer.bounds);
                    combinedBounds = b;
                }
            }

            // With no renderers there are no bounds, and goChild stays at zero.
            if (combinedBounds != null) {
                // Moves the bounds centre onto the pivot in x and z and puts the bounds bottom at
                // y 0. For example, centre (1,2,3) with extents.y 2 gives localPosition (-1,0,-3).
                goChild.transform.localPosition = -combinedBounds.Value.center + combinedBounds.Value.extents.y * Vector3.up;
            }

            CreateAndPlaceLibrary.Instance.Library.Add ("Custom/" + goItem.name, objLibrary);
            // The prefab entry uses the library key with "/0" appended.
            CreateAndPlaceLibrary.Instance.PrefabLibrary.Add ("Custom/" + goItem.name + "/0", goItem);
            objLibrary.Variations = new List<GameObject>();
            goItem.transform.SetParent (CreateAndPlaceLibrary.Instance.transform.Find ("Custom"), true);
            // The root is kept inactive, so this built template is neither rendered nor collided
            // with where it sits.
            goItem.gameObject.SetActive (false);

        }

        /// <summary>
        /// If the name starts with the separator, the text between the first and second separator
        /// is returned. With a separator "#", "#wood.png#x" gives "wood.png"; other names are
        /// returned as they are.
        /// </summary>
        private static string ParseTileTextureName (string rawTileTextureName) {
            var surroundingChar = MaterialConverter.TextureFilenameSeparator;
            if (!string.IsNullOrEmpty (rawTileTextureName) && rawTileTextureName.Substring (0, surroundingChar.Length) == surroundingChar) {
                return rawTileTextureName.Split (new string[] { surroundingChar }, StringSplitOptions.None) [1];
            }

            return rawTileTextureName;
        }

        /// <summary>
        /// A missing file is not an error: the TextureData is built with null bytes, and its file
        /// type still comes from the path's extension.
        /// </summary>
        private static TextureData ReadTexture (string textureName, string assetFolder) {
            textureName = ParseTileTextureName (textureName);
            var texturePath = Path.Combine (assetFolder, textureName);
            byte[] textureBytes = null;
            if (File.Exists (texturePath)) {
                textureBytes = File.ReadAllBytes (texturePath);
            }

            var filetype = TextureData.GetFileTypeFromExtension (Path.GetExtension (texturePath));

            return new TextureData (textureName, filetype, textureBytes);
        }

        /// <summary>
        /// Builds one Unity material per row of MaterialTable, keyed by the row Id. The textures
        /// dictionary caches TextureData by name, so a texture shared by several materials is read
        /// from disk once per call.
        /// </summary>
        private static Dictionary<int, Material> BuildMaterials (string dbPath, string assetsFolder) {
            var materials = new Dictionary<int, Material> ();
            using (var db = new SQLiteConnection (dbPath, true)) {
                var q = db.Table<MaterialTable> ();
                var textures = new Dictionary<string, TextureData> ();
                q.ToList ().ForEach (m => {
                    var newMat = MaterialConverter.GetMaterialFromMaterialJson (MaterialConverter.DeserializeJson (m.Data), m.Id);
                    var texName = "";
                    var bumpName = "";
                    if (newMat.MainTex != null) {
                        // A file name of "<Unnamed>" falls back to the texture's own name. The
                        // chosen name is both the cache key and the file looked up in the assets
                        // folder.
                        texName = newMat.MainTex.TextureFileName == "<Unnamed>" ? newMat.MainTex.TextureName : newMat.MainTex.TextureFileName;
                        if (!textures.ContainsKey (texName))
                            textures[texName] = ReadTexture (texName, assetsFolder);
                    }
                    if (newMat.BumpMap != null) {
                        bumpName = newMat.BumpMap.TextureFileName == "<Unnamed>" ? newMat.BumpMap.TextureName : newMat.BumpMap.TextureFileName;
                        if (!textures.ContainsKey (bumpName))
                            textures[bumpName] = ReadTexture (bumpName, assetsFolder);
                    }
                    Texture2D mainTex = null;
                    Texture2D bumpMap = null;
                    if (newMat.MainTex != null) {
                        bool hasAlphaWithColor;
                        // texName was filled in the block above under the same null check, so the
                        // cache lookup always finds an entry.
                        mainTex = TextureSupport.GetTexture(newMat, newMat.MainTex, textures[texName], out hasAlphaWithColor);
                        // A texture with alpha in its colour can switch the mode to
                        // CutoutWithAlpha. This must happen before CreateTweakerShader below,
                        // which reads newMat.
                        if (hasAlphaWithColor && newMat.SwitchToCutoutWithAlphaIfTransparentTexture) {
                            newMat.Mode = BlendModePortable.CutoutWithAlpha;
                        }
                    }
                    if (newMat.BumpMap != null) {
                        bool hasAlphaWithColor;
                        bumpMap = TextureSupport.GetTexture(newMat, newMat.BumpMap, textures[bumpName], out hasAlphaWithColor);
                        if (hasAlphaWithColor && newMat.SwitchToCutoutWithAlphaIfTransparentTexture) {
                            newMat.Mode = BlendModePortable.CutoutWithAlpha;
                        }
                    }

                    // Each material is a fresh copy of the default, so per-material shader
                    // settings do not change the shared fallback.
                    var unityMat = new Material (GetDefaultMat ());
                    TweakerShaderSupport.CreateTweakerShader (newMat, unityMat, mainTex, bumpMap);
                    WelmeTorRenderControl.RegisterMaterialUsage(unityMat, true, true);
                    // If a later row has the same Id, it overwrites the earlier material.
                    materials[m.Id] = unityMat;
                });
            }
            return materials;
        }

        /// <summary>
        /// Reads an int32 entry count. Each entry holds a length-prefixed id, a subset count, and
        /// for each subset a material id and a face count with three int32 indices per face. It
        /// then holds a vertex count with 8 floats per vertex and an instance count, where each
        /// instance has one int32 followed by 16 floats. All entries feed the one result keyed by
        /// material id.
        /// </summary>
        private static Dictionary<int, GameObject> BuildGeometries (string geometryPath) {
            var result = new Dictionary<int, GameObject> ();
            using (var fs = File.OpenRead (geometryPath)) {
                using (var br = new BinaryReader (fs)) {
                    var nEntries = br.ReadInt32 ();
                    for (int i = 0; i < nEntries; i++) {
                        // The id bytes are read only to advance the stream and are not used
                        // afterwards.
                        var id = br.ReadBytes (br.ReadInt32 ());
                        var nSubsets = br.ReadInt32 ();
                        var subsetIndices = new List<List<int>> ();
                        var meshes = new Dictionary<int, Mesh> ();
                        var materialBySubset = new Dictionary<int, int> ();
                        for (int j = 0; j < nSubsets; j++) {
                            var surroundingSceneId = br.ReadInt32 ();
                            materialBySubset[j] = surroundingSceneId;
                            var triangleIndices = new List<int> ();
                            var nFaces = br.ReadInt32 ();
                            for (int k = 0; k < nFaces; k++) {
                                triangleIndices.Add (br.ReadInt32 ());
                                triangleIndices.Add (br.ReadInt32 ());
                                triangleIndices.Add (br.ReadInt32 ());
                            }
                            subsetIndices.Add (triangleIndices);
                        }
                        var nVertices = br.ReadInt32 ();
                        var vertices = new List<Vector3> ();
                        var uv = new List<Vector2> ();

                        // Each vertex is 8 floats (32 bytes), so 100 vertices read 3200 bytes.
                        // Only position (floats 0 to 2) and UV (floats 6 and 7) are kept.
                        FastArraySerializer.AsFloatArray (br.ReadBytes (nVertices * sizeof (float) * 8), (farray) => {
                            for (int j = 0; j < nVertices; j++) {
                                vertices.Add (new Vector3 (farray[j * 8 + 0], farray[j * 8 + 1], farray[j * 8 + 2]));
                                uv.Add (new Vector2 (farray[j * 8 + 6], farray[j * 8 + 7]));
                            }
                        });
                        // Each subset gets its own compact vertex list holding only the vertices
                        // it uses. Indices [5,9,5] give vertices [v5,v9] and triangles [0,1,0].
                        for (int j = 0; j < nSubsets; j++) {
                            var translateDictionary = new Dictionary<int, int> ();
                            var deduplicatedVertices = new List<Vector3> ();
                            var deduplicatedUV = new List<Vector2> ();
                            var deducedTri = new List<int> ();
                            foreach (var item in subsetIndices[j]) {
                                int translatedIndex;
                                if (!translateDictionary.TryGetValue (item, out translatedIndex)) {
                                    translatedIndex = deduplicatedVertices.Count;
                                    translateDictionary[item] = deduplicatedVertices.Count;
                                    deduplicatedVertices.Add (vertices[item]);
                                    deduplicatedUV.Add (uv[item]);
                                }
                                deducedTri.Add (translatedIndex);
                            }

                            // A subset with no faces gets no mesh, so the instance loop skips it
                            // through TryGetValue.
                            if (deduplicatedVertices.Count == 0) {
                                continue;
                            }

                            var new_mesh = new Mesh ();
                            new_mesh.SetVertices (deduplicatedVertices);
                            new_mesh.SetUVs (0, deduplicatedUV);
                            new_mesh.SetTriangles (deducedTri, 0);
                            // Normals are computed from the triangles because the file's
                            // per-vertex data between position and UV is not read.
                            new_mesh.RecalculateNormals ();
                            meshes.Add (j, new_mesh);
                        }
                        // The subset meshes are shared: each instance creates one object per
                        // subset that has a mesh, and all of them reference the same Mesh.
                        var nInstance = br.ReadInt32 ();
                        if (nInstance != 0) {
                            for (int j = 0; j < nInstance; j++) {
                                br.ReadInt32 ();
                                var nativeTransform = new NativeTransform ();
                                // The 16 floats fill the matrix with the first index as the outer
                                // loop.
                                for (var ix = 0; ix < 4; ix++) {
                                    for (var iy = 0; iy < 4; iy++) {
                                        nativeTransform[ix, iy] = br.ReadSingle ();
                                    }
                                }
                                for (var ik = 0; ik < nSubsets; ik++) {
                                    Mesh mesh;
                                    if (meshes.TryGetValue (ik, out mesh)) {
                                        var go = new GameObject ();
                                        nativeTransform.ExtractTransform (go.transform);
                                        var mf = go.AddComponent<MeshFilter> ();
                                        mf.sharedMesh = mesh;
                                        // The render mesh is also used as the collider mesh, so
                                        // the placed object can be collided with using its visible
                                        // shape.
                                        var mc = go.AddComponent<MeshCollider> ();
                                        mc.sharedMesh = mesh;
                                        go.layer = LayerMask.NameToLayer ("WalkableUGC"); // UGC Walkable layer
                                        int materialId;
                                        if (!materialBySubset.TryGetValue (ik, out materialId)) {
                                            materialId = -1;
                                        }
                                        GameObject subsetParentGO;
                                        // Objects from every entry and instance that share a
                                        // material id are gathered under one parent, matching the
                                        // key that BuildGameObject uses to look up materials.
                                        if (!result.TryGetValue (materialId, out subsetParentGO)) {
                                            subsetParentGO = new GameObject ();
                                            result[materialId] = subsetParentGO;
                                        }
                                        // The new parent sits at the origin with an identity
                                        // transform, and worldPositionStays is true, so the
                                        // extracted instance transform is kept.
                                        go.transform.SetParent (subsetParentGO.transform, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
