/*
 * Loads a prebuilt scene cache from three files in the WelmeTor data's containing directory and
 * turns it into LayerControllers and GameObjects. The Read coroutine consumes the main stream
 * strictly in file order: two header strings, scene bounds, viewports, shared meshes, inspection
 * layers, rendering layers and prefabs, then the vertex lookup and optional layer lookup files.
 * The section readers only parse data into the _meshContainers and _layerControllers lists. After
 * the jump to Unity, Read walks those controllers to create GameObjects, defers inspection objects
 * into the scene's group dictionary, and reports loading progress through the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeTor.Format.Resources;
using WelmeTor.Format.Util;
using Geometry = WelmeTor.Format.Resources.Geometry;
using Viewport = WelmeTor.Format.Resources.Viewport;
using WelmeTor.Integration.Unity.CielaSpike;
using UnityEngine;
using Prefab = WelmeTor.Format.Resources.Geometry.Prefab;

namespace WelmeTor.Integration.Unity
{
    public class CacheReader
    {
        /// <summary>
        /// Main cache stream; every section reader advances it, so sections must be read in the
        /// order Read calls them.
        /// </summary>
        private readonly BinaryReader _binaryReader;
        private readonly BinaryReader _vertexLookupReader;
        private readonly BinaryReader _layerLookupReader;
        /// <summary>
        /// Shared meshes in file order; ReadInspectionMesh looks them up by index, so ReadMesh must
        /// run before it.
        /// </summary>
        private readonly List<MeshContainer> _meshContainers = new List<MeshContainer>();
        /// <summary>
        /// Filled by the inspection, rendering and prefab readers in that order and walked by Read
        /// to build GameObjects.
        /// </summary>
        private readonly List<LayerController> _layerControllers = new List<LayerController>();
        /// <summary>
        /// A missing main or vertex lookup file makes FileInfo.Length or the FileStream constructor
        /// throw here.
        /// </summary>
        public CacheReader(WelmeTor.Format.WelmeTor welmetor)
        {
            var fileInfo = new FileInfo(Path.Combine(welmetor.ContainingDirectory.FullName, "UnityOptimizer.vrc.cache"));
            Stream stream;
            // Integer division in MiB: a file under 2001 MiB is read fully into memory, a larger
            // one is streamed from disk.
            if (fileInfo.Length/(1024 * 1024) <= 2000)
            {
                var fileStream = new MemoryStream(File.ReadAllBytes(fileInfo.FullName));
                stream = fileStream;
            }
            else
            {
                stream = new System.IO.FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            _binaryReader = new BinaryReader(stream);
            var fileInfo1 = new FileInfo(Path.Combine(welmetor.ContainingDirectory.FullName, "VertexLookUp.vrc.cache"));
            // The vertex lookup file must exist, whereas the layer lookup file below is optional
            // and leaves _layerLookupReader null when absent.
            _vertexLookupReader = new BinaryReader(new System.IO.FileStream(fileInfo1.FullName, FileMode.Open, FileAccess.Read, FileShare.Read));
            var layerLookupCache = new FileInfo(Path.Combine(welmetor.ContainingDirectory.FullName, "LayerLookUp.vrc.cache"));
            if (layerLookupCache.Exists)
            {
                _layerLookupReader = new BinaryReader(new System.IO.FileStream(layerLookupCache.FullName, FileMode.Open, FileAccess.Read, FileShare.Read));
            }
        }

        public void Close()
        {
            _binaryReader.Close();
        }

        /// <summary>
        /// As an iterator, nothing is read until the caller first advances it, normally by running
        /// it as a coroutine.
        /// </summary>
        public IEnumerator Read(Scene scene, Action onFinish = null, bool responsiveLoading = true)
        {

            // Both header strings are read and discarded only to move the stream past them.
            _binaryReader.ReadString();
            _binaryReader.ReadString();
            ReadBounding(scene);
            ReadViewports(scene);
            // Progress bands: viewports end at 5, meshes fill 5–30, inspection layers 30–55,
            // rendering layers 55–80, prefabs 80–90 and GameObject building 90–100.
            scene.SetStatusProgress(Scene.BuildStatuses.Loading, 5);
            ReadMesh(scene);
            ReadInspectionMesh(scene);
            ReadRenderingMesh(scene);
            ReadPrefab(scene);
            // The lookup files are read after all main stream sections; LayerLookUp.Active is set
            // only when its file parses without throwing.
            VertexLookUp.Read(_vertexLookupReader);
            if (_layerLookupReader != null)
            {
                try
                {
                    LayerLookUp.Read(_layerLookupReader);
                    LayerLookUp.Active = true;
                }
                catch (Exception)
                {
                    // This is because previous cache file don't have to layer look up data.
                }
            }

            // Everything above only parses data; from here on GameObjects are created, which Unity
            // permits only on its main thread.
            yield return Ninja.JumpToUnity;
            for (int i = 0; i < _layerControllers.Count; i++)
            {
                // Each controller gets a fresh GameObject parented under its controller's Parent.
                _layerControllers[i].GameObject = new GameObject();
                var names = _layerControllers[i].Names.ToArray();
                // With 30 or more layer names the joined list is cut to its first 20 characters;
                // the test counts names, not characters.
                _layerControllers[i].GameObject.name = names.Length >= 30 ? string.Join(", ", names).Substring(0, 20) : string.Join(", ", names);
                _layerControllers[i].GameObject.transform.parent = _layerControllers[i].Parent.transform;
                foreach (var gameObjectContainer in _layerControllers[i]._gameObjectContainers)
                {
                    // Inspection containers are not built here; they are grouped by GroupId in the
                    // scene together with their controller, so several controllers can share one
                    // group list.
                    if (gameObjectContainer is InspectionGameObjectContainer)
                    {
                        var igc = ((InspectionGameObjectContainer)gameObjectContainer);
                        var groupId = igc.GroupId;
                        if (!scene.GroupIdMeshDictionary.ContainsKey(groupId))
                        {
                            scene.GroupIdMeshDictionary[groupId] =
                                new List<KeyValuePair<LayerController, InspectionGameObjectContainer>>();
                        }
                        scene.GroupIdMeshDictionary[groupId].Add(new KeyValuePair<LayerController, InspectionGameObjectContainer>(_layerControllers[i], igc));
                    }
                    else
                    {
                        gameObjectContainer.BuildGameObjects(_layerControllers[i]);
                        // Yields a frame only when the monitor reports slow work and responsive
                        // loading is on; with responsiveLoading false the whole build runs without
                        // yielding.
                        if (scene.Monitor.IsYieldSlow() & responsiveLoading)
                        {
                            yield return null;
                        }
                    }
                }

                // The layer object starts active only if every one of its layer names is visible;
                // a controller with no names counts as visible.
                var hasVisibility = _layerControllers[i].Visibility.Values.Aggregate(true, (current, visibility) => current && visibility);
                _layerControllers[i].GameObject.SetActive(hasVisibility);
                // For example, controller 5 of 20 gives (int)(0.25 * 10) + 90 = 92.
                scene.SetStatusProgress(Scene.BuildStatuses.Loading, (int)(((float)i / _layerControllers.Count) * 10) + 90, string.Format(" {0} / {1}", i, _layerControllers.Count));
            }

            // onFinish runs only after every controller has been processed, and not at all if an
            // exception stops the coroutine.
            if (onFinish != null)
                onFinish();
        }

        public void ReadBounding(Scene scene)
        {
            // Six floats come in min/max pairs per axis and become a center and size; for example
            // minX -2 and maxX 4 give center x 1 and size x 6.
            var minX = _binaryReader.ReadSingle();
            var maxX = _binaryReader.ReadSingle();
            var minY = _binaryReader.ReadSingle();
            var maxY = _binaryReader.ReadSingle();
            var minZ = _binaryReader.ReadSingle();
            var maxZ = _binaryReader.ReadSingle();
            scene.Bounding = new Bounds(new Vector3((minX + maxX) / 2, (minY + maxY) / 2, (minZ + maxZ) / 2), new Vector3(maxX - minX, maxY - minY, maxZ - minZ));
        }

        public void ReadViewports(Scene scene)
        {
            // Each viewport record is a name, nine floats for position, up and forward, then a
            // count of layer name/visibility pairs.
            var viewportCount = _binaryReader.ReadInt32();
            for (var i = 0; i < viewportCount; i++)
            {
                var viewportName = _binaryReader.ReadString();
                // Object initializers run in written order, so the nine ReadSingle calls consume
                // position, up and forward in stream order; a repeated name replaces the earlier
                // viewport.
                scene.Viewports[viewportName] = new Viewport
                {
                    Name = viewportName,
                    WorldPosition =
                        new Geometry.Vector3(_binaryReader.ReadSingle(), _binaryReader.ReadSingle(),
                            _binaryReader.ReadSingle()),
                    UpDirection =
                        new Geometry.Vector3(_binaryReader.ReadSingle(), _binaryReader.ReadSingle(),
                            _binaryReader.ReadSingle()),
                    ForwardDirection =
                        new Geometry.Vector3(_binaryReader.ReadSingle(), _binaryReader.ReadSingle(),
                            _binaryReader.ReadSingle())
                };
                var layerCount = _binaryReader.ReadInt32();
                for (var j = 0; j < layerCount; j++)
                {
                    scene.Viewports[viewportName].LayerVisibility[_binaryReader.ReadString()] = _binaryReader.ReadBoolean();
                }
            }
        }

        public void ReadMesh(Scene scene)
        {
            var meshContainerCount = _binaryReader.ReadInt32();
            for (var meshContainerIndex = 0; meshContainerIndex < meshContainerCount; meshContainerIndex++)
            {
                // Each mesh container holds a counted list of sub-mesh containers, each with its
                // own vertex block followed by per-material triangle lists.
                var meshContainer = new MeshContainer();
                var subMeshContainerCount = _binaryReader.ReadInt32();
                for (var subMeshContainerIdx = 0; subMeshContainerIdx < subMeshContainerCount; subMeshContainerIdx++)
                {

                    var vertexCount = _binaryReader.ReadInt32();
                    var subMeshContainer = new SubMeshContainer(vertexCount);
                    var submeshCountPerMeshContainer = _binaryReader.ReadInt32();
                    // Vertices are packed as eight floats each, position xyz, normal xyz and UV
                    // xy, so 100 vertices occupy 8 * 4 * 100 = 3200 bytes.
                    FastArraySerializer.AsFloatArray(_binaryReader.ReadBytes(8 * 4 * vertexCount), (data) =>
                    {
                        for (var vIndex = 0; vIndex < vertexCount; vIndex++)
                        {
                            subMeshContainer.Vertices[vIndex].x = data[vIndex * 8];
                            subMeshContainer.Vertices[vIndex].y = data[vIndex * 8 + 1];
                            subMeshContainer.Vertices[vIndex].z = data[vIndex * 8 + 2];
                            subMeshContainer.Normals[vIndex].x = data[vIndex * 8 + 3];
                            subMeshContainer.Normals[vIndex].y = data[vIndex * 8 + 4];
                            subMeshContainer.Normals[vIndex].z = data[vIndex * 8 + 5];
                            subMeshContainer.UVs[vIndex].x = data[vIndex * 8 + 6];
                            subMeshContainer.UVs[vIndex].y = data[vIndex * 8 + 7];
                        }
                    });
                    for (int j = 0; j < submeshCountPerMeshContainer; j++)
                    {
                        var materialId = _binaryReader.ReadInt32();
                        // The stored count is of triangles; multiplying by 3 gives the index
                        // count, so 10 triangles read 30 ints, 120 bytes.
                        var indexCount = _binaryReader.ReadInt32() * 3;
                        var triangles = new int[indexCount];
                        FastArraySerializer.AsIntArray(_binaryReader.ReadBytes(4 * indexCount),(data) =>
                        {
                            for (var trianglesIndex = 0; trianglesIndex < indexCount; trianglesIndex++)
                            {
                                triangles[trianglesIndex] = data[trianglesIndex];
                            }
                        });
                        // MaterialIds and Trangles grow in step, so entry n of one pairs with
                        // entry n of the other.
                        subMeshContainer.MaterialIds.Add(materialId);
                        subMeshContainer.Trangles.Add(triangles);
                    }
                    meshContainer.MeshContainers.Add(subMeshContainer);
                }
                _meshContainers.Add(meshContainer);
                // Maps container progress into the 5–30 band; for example 50 of 100 gives
                // (int)(0.5 * 25) + 5 = 17.
                scene.SetStatusProgress(Scene.BuildStatuses.Loading, (int)((float)meshContainerIndex / meshContainerCount * 25) + 5);
            }
        }

        public void ReadInspectionMesh(Scene scene)
        {
            // A count of -1 marks that the section carries sequence timing: start and end ticks
            // follow, then the real controller count, and each container later has four extra
            // normalised time floats.
            var layerControllerCount = _binaryReader.ReadInt32();
            var hasExtraInfo = false;
            if (layerControllerCount == -1)
            {
                hasExtraInfo = true;
                scene.HasSequence = true;
                // The Int64 values are DateTime ticks; if the rendering section also has timing,
                // its values replace these.
                scene.StartTime = new DateTime(_binaryReader.ReadInt64());
                scene.EndTime = new DateTime(_binaryReader.ReadInt64());
                layerControllerCount = _binaryReader.ReadInt32();
            }
            for (int layerControllerIndex = 0; layerControllerIndex < layerControllerCount; layerControllerIndex++)
            {
                var layerController = new LayerController(scene.InspectionMesh);
                {
                    // Every layer name is added to the controller and registered in the scene;
                    // scene.Layers keeps the visibility from the last controller that mentions a
                    // name, while scene.LayerControllers collects all of them.
                    var layerNameCount = _binaryReader.ReadInt32();
                    for (int j = 0; j < layerNameCount; j++)
                    {
                        var ln = _binaryReader.ReadString();
                        layerController.Names.Add(ln);
                        layerController.Visibility[ln] = _binaryReader.ReadBoolean();
                        scene.Layers[ln] = layerController.Visibility[ln];
                        if (!scene.LayerControllers.ContainsKey(ln))
                        {
                            scene.LayerControllers[ln] = new List<LayerController>();
                        }
                        scene.LayerControllers[ln].Add(layerController);
                    }
                }
                {
                    var gameObjectContainerCount = _binaryReader.ReadInt32();
                    for (int j = 0; j < gameObjectContainerCount; j++)
                    {
                        //load the actual data
                        var meshContainerIndex = _binaryReader.ReadInt32();
                        // Each record is an index into _meshContainers, a group id and twelve
                        // floats for position, LookUp1, LookUp2 and scale, read in that order by
                        // the initializer; an index past the list throws.
                        var groupId = _binaryReader.ReadInt32();
                        var gameObjectContainer = new InspectionGameObjectContainer()
                        {
                            Scene = scene,
                            GroupId = groupId,
                            MeshContainer = _meshContainers[meshContainerIndex],
                            Position = new Vector3(_binaryReader.ReadSingle(), _binaryReader.ReadSingle(), _binaryReader.ReadSingle()),
                            LookUp1 = new Vector3(_binaryReader.ReadSingle(), _binaryReader.ReadSingle(), _binaryReader.ReadSingle()),
                            LookUp2 = new Vector3(_binaryReader.ReadSingle(), _binaryReader.ReadSingle(), _binaryReader.ReadSingle()),
                            Scale = new Vector3(_binaryReader.ReadSingle(), _binaryReader.ReadSingle(), _binaryReader.ReadSingle())
                        };
                        if (hasExtraInfo)
                        {
                            gameObjectContainer.NormalisedStartTime = _binaryReader.ReadSingle();
                            gameObjectContainer.NormalisedEndTime = _binaryReader.ReadSingle();
                            gameObjectContainer.NormalisedRemoveStartTime = _binaryReader.ReadSingle();
                            gameObjectContainer.NormalisedRemoveEndTime = _binaryReader.ReadSingle();
                        }
                        layerController.AddGameObjectContainer(gameObjectContainer);
                    }
                }
                _layerControllers.Add(layerController);
                // Maps controller progress into the 30–55 band.
                scene.SetStatusProgress(Scene.BuildStatuses.Loading, (int)((float)layerControllerIndex / layerControllerCount * 25) + 30, string.Format(" {0} / {1}", layerControllerIndex, layerControllerCount));
            }
        }

        public void ReadRenderingMesh(Scene scene)
        {
            var layerControllerCount = _binaryReader.ReadInt32();
            var hasExtraInfo = false;
            if (layerControllerCount == -1)
            {
                hasExtraInfo = true;
                scene.HasSequence = true;
                scene.StartTime = new DateTime(_binaryReader.ReadInt64());
                scene.EndTime = new DateTime(_binaryReader.ReadInt64());
                layerControllerCount = _binaryReader.ReadInt32();
            }
            for (int layerControllerIndex = 0; layerControllerIndex < layerControllerCount; layerControllerIndex++)
            {
                // Rendering controllers carry their own geometry in each container rather than
                // referencing _meshContainers.
                var layerController = new LayerController(scene.RenderringMesh);
                {
                    var layerNameCount = _binaryReader.ReadInt32();
                    for (int j = 0; j < layerNameCount; j++)
                    {
                        var ln = _binaryReader.ReadString();
                        layerController.Names.Add(ln);
                        layerController.Visibility[ln] = _binaryReader.ReadBoolean();
                        scene.Layers[ln] = layerController.Visibility[ln];
                        if (!scene.LayerControllers.ContainsKey(ln))
                        {
                            scene.LayerControllers[ln] = new List<LayerController>();
                        }
                        scene.LayerControllers[ln].Add(layerController);
                    }
                }
                {
                    var gameObjectContainerCount = _binaryReader.ReadInt32();
                    // Each rendering container record is a vertex count, a material count, the
                    // vertex block, then each material id with its triangles.
                    for (int j = 0; j < gameObjectContainerCount; j++)
                    {
                        var vertexCount = _binaryReader.ReadInt32();
                        var subMeshContainer = new SubMeshContainer(vertexCount);
                        if (hasExtraInfo)
                        {
                            // Vertex colors are allocated only for sequence data, where each
                            // vertex has four extra floats.
                            subMeshContainer.Colors = new Color[vertexCount];
                        }
                        var materialCount = _binaryReader.ReadInt32();
                        // Stride is 8 floats, or 12 with RGBA color; for example 100 colored
                        // vertices read 12 * 4 * 100 = 4800 bytes.
                        var countPerVertex = 8 + (hasExtraInfo ? 4 : 0);
                        FastArraySerializer.AsFloatArray(_binaryReader.ReadBytes(countPerVertex * 4 * vertexCount), (data) =>
                        {
                            for (var vIdx = 0; vIdx < vertexCount; vIdx++)
                            {
                                subMeshContainer.Vertices[vIdx].x = data[vIdx * countPerVertex];
                                subMeshContainer.Vertices[vIdx].y = data[vIdx * countPerVertex + 1];
                                subMeshContainer.Vertices[vIdx].z = data[vIdx * countPerVertex + 2];
                                subMeshContainer.Normals[vIdx].x = data[vIdx * countPerVertex + 3];
                                subMeshContainer.Normals[vIdx].y = data[vIdx * countPerVertex + 4];
                                subMeshContainer.Normals[vIdx].z = data[vIdx * countPerVertex + 5];
                                subMeshContainer.UVs[vIdx].x = data[vIdx * countPerVertex + 6];
                                subMeshContainer.UVs[vIdx].y = data[vIdx * countPerVertex + 7];
                                if (hasExtraInfo)
                                {
                                    subMeshContainer.Colors[vIdx].r = data[vIdx * countPerVertex + 8];
                                    subMeshContainer.Colors[vIdx].g = data[vIdx * countPerVertex + 9];
                                    subMeshContainer.Colors[vIdx].b = data[vIdx * countPerVertex + 10];
                                    subMeshContainer.Colors[vIdx].a = data[vIdx * countPerVertex + 11];
                                }
                            }
                        });
                        var materials = new int[materialCount];
                        for (var k = 0; k < materialCount; k++)
                        {
                            // Each material id is followed by its triangle count and indices, so
                            // materials[k] pairs with the k-th triangle list.
                            materials[k] = _binaryReader.ReadInt32();
                            var indexCount = _binaryReader.ReadInt32() * 3;
                            var triangles = new int[indexCount];
                            FastArraySerializer.AsIntArray(_binaryReader.ReadBytes(4 * indexCount), (data) =>
                          {
                              for (var trianglesIndex = 0; trianglesIndex < indexCount; trianglesIndex++)
                              {
                                  triangles[trianglesIndex] = data[trianglesIndex];
                              }
                          });
                            subMeshContainer.Trangles.Add(triangles);
                        }
                        // Material ids are kept on the game object container here, not on the
                        // sub-mesh container.
                        var gameObjectContainer = new RenderingGameObjectContainer()
                        {
                            Scene = scene,
                            SubMeshContainer = subMeshContainer,
                            MaterialIds = materials,
                        };
                        layerController.AddGameObjectContainer(gameObjectContainer);
                    }
                }
                _layerControllers.Add(layerController);
                // Maps controller progress into the 55–80 band.
                scene.SetStatusProgress(Scene.BuildStatuses.Loading, (int)((float)layerControllerIndex / layerControllerCount * 25) + 55, string.Format(" {0} / {1}", layerControllerIndex, layerControllerCount));
            }
        }

        private void ReadPrefab(Scene scene)
        {
            // Prefabs are grouped by their PrefabType text, with one LayerController per type
            // created the first time that type appears.
            var layerControllers = new Dictionary<string, LayerController>();
            var prefabCount = _binaryReader.ReadInt32();
            for (int i = 0; i < prefabCount; i++)
            {
                var prefab = new Geometry.Prefab();
                // Prefab.GetData reads the prefab's own record from the main stream, so its layout
                // decides where the next prefab begins.
                prefab.GetData(_binaryReader, false);
                if (!layerControllers.ContainsKey(prefab.PrefabType.ToString()))
                {
                    layerControllers[prefab.PrefabType.ToString()] = new LayerController(scene.PrefabMesh);
                    // Prefab layers are named "- RPC " plus the type and start visible in both the
                    // controller and the scene.
                    var ln = "- RPC " + prefab.PrefabType.ToString();
                    layerControllers[prefab.PrefabType.ToString()].Names.Add(ln);
                    layerControllers[prefab.PrefabType.ToString()].Visibility[ln] = true;
                    if (!scene.LayerControllers.ContainsKey(ln))
                    {
                        scene.LayerControllers[ln] = new List<LayerController>();
                    }
                    scene.LayerControllers[ln].Add(layerControllers[prefab.PrefabType.ToString()]);
                    // Added to _layerControllers once per type, after the inspection and rendering
                    // controllers, so Read builds prefab objects last.
                    _layerControllers.Add(layerControllers[prefab.PrefabType.ToString()]);
                    scene.Layers[ln] = true;
                }
                var gameObjectContainer = new PrefabObjectContainer()
                {
                    Scene = scene,
                    Prefab = prefab,
                    Index = i,
                };
                layerControllers[prefab.PrefabType.ToString()].AddGameObjectContainer(gameObjectContainer);
                var progress = ((float)i / prefabCount);
                // Progress is reported only every tenth prefab, in the 80–90 band.
                if (i % 10 == 0)
                {
                    scene.SetStatusProgress(Scene.BuildStatuses.Loading, (int)(10 * progress) + 80);
                }
            }
        }
    }
}
