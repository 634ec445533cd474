/*
 * Builds Unity renderers for all mesh instances that share one material. Build splits
 * MeshInstances into batches under the vertex limit, and each batch is merged on a worker thread
 * into world-space arrays. A continuation on the main-queue scheduler then creates the material if
 * needed, registers a lookup value per instance, and creates a surface GameObject with a child
 * line mesh for edges. Static fallback keys give materials missing from the factory's id map a
 * stable number for a small vertex offset.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.Rendering;


namespace WelmeTor.UnityApp
{
    public class RendererBuilder
    {
        public Guid MaterialId;
        public readonly List<NativeMeshInstance> MeshInstances;
        private readonly BuilderFactory _factory;

        private Vector3 perturbAmount;

        /// <summary>
        /// Counter for materials absent from the factory's original-id map; the first value handed
        /// out is 102412.
        /// </summary>
        private static int fallbackKey = 102411;

        /// <summary>
        /// Shared by all builders, so a material id keeps its fallback value.
        /// </summary>
        private static ConcurrentDictionary<Guid, int> fallBackKeys = new ConcurrentDictionary<Guid, int>();

        private static object fallbackKeyLock = new object();

        /// <summary>
        /// Builds a line-topology mesh from edge index pairs, keeping only referenced vertices. For
        /// example, lines [5, 7, 7, 9] yield vertices [v5, v7, v9] and indices [0, 1, 1, 2], each
        /// kept vertex carrying its entry from uv.
        /// </summary>
        public Mesh CreateEdgeGo(Vector3[] vecs, List<Vector2> uv, int[] lines)
        {
            List<Vector3> vertices = new List<Vector3>(); // Final Temp Vertices
            Dictionary<int, int> dict = new Dictionary<int, int>();
            List<int> triangles = new List<int>(); // Final Triangles
            List<Vector2> finalUVs = new List<Vector2>();

            foreach (int index in lines)
            {
                int vertexIndex;

                // The first use of a source index appends its vertex and UV; later uses reuse the
                // stored compact index.
                if (!dict.TryGetValue(index, out vertexIndex))
                {
                    vertices.Add(vecs[index]);
                    finalUVs.Add(uv[index]);
                    dict[index] = vertices.Count() - 1; // the global index of this vertex (vecs[index]) * is mapped to its global index in the Generated Mesh* (dict[vecs[index]]) <* 
                                                        // because it's created the first time we process this vecs[index]
                }

                triangles.Add(dict[index]);
            }


            // Rebuild Global List
            dict.Clear();

            Mesh mesh = new Mesh { subMeshCount = 1 };
            mesh.indexFormat = vertices.Count > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
            mesh.vertices = vertices.ToArray();
            // uv5 is UV channel 4, the channel that holds lookup values on the surface mesh too.
            mesh.uv5 = finalUVs.ToArray();
            mesh.SetIndices(triangles.ToArray(), MeshTopology.Lines, 0);
            return mesh;
        }

        public RendererBuilder(Guid materialId, BuilderFactory factory)
        {
            MaterialId = materialId;
            MeshInstances = new List<NativeMeshInstance>();
            int mainId;
            // Uses the factory's mapped id when present, otherwise a previously assigned or newly
            // issued fallback key.
            if (factory.OriginalMaterialId.TryGetValue(materialId, out int mainIdIfBitmaped) ||
                fallBackKeys.TryGetValue(materialId, out mainIdIfBitmaped))
            {
                mainId = mainIdIfBitmaped;
            }
            else
            {
                lock (fallbackKeyLock)
                {
                    fallbackKey++;
                }
                fallBackKeys[materialId] = fallbackKey;
                mainId = fallbackKey;
            }
            // Each component is mainId times a constant, modulo 0.001, so every merged vertex
            // shifts by less than 0.001 per axis by an amount that depends only on mainId.
            perturbAmount = new Vector3((mainId * 2.73356f) % 0.001f, (mainId * 3.23256f) % 0.001f, (mainId * 2.53296f) % 0.001f);
            _factory = factory;
        }

        /// <summary>
        /// Merges one batch into a single mesh. The worker part only fills plain arrays; everything
        /// that creates Unity objects sits in the continuation on the Dispatcher's main-queue
        /// scheduler. Instances whose mesh id is not in NativeMeshes are skipped.
        /// </summary>
        private Task MergeAndBuild(List<NativeMeshInstance> mergeInstances)
        {

            return Task.Factory.StartNew(() =>
            {
                List<Vector3> vertices = new List<Vector3>();
                List<int> triangles = new List<int>();
                List<Vector2> uv = new List<Vector2>();
                List<int> edges = new List<int>();
                List<(int,Guid)> verticesCount = new List<(int,Guid)>();

                foreach (var mi in mergeInstances)
                {
                    if (_factory.NativeMeshes.TryGetValue(mi.MeshId, out NativeMeshInfo meshInfo))
                    {
                        // This instance's vertices start after all earlier ones, so its triangle
                        // and edge indices are offset by this count.
                        int prevCount = vertices.Count;
                        bool shouldFlip = mi.Transform.DoesMatrixNeedNormalFlip();
                        vertices.AddRange(meshInfo.NativeMesh.Vertices.Select(v => (mi.Transform * v) + perturbAmount));
                        for (int x = 0; x < meshInfo.NativeMesh.Triangles.Length / 3; x++)
                        {
                            triangles.Add(meshInfo.NativeMesh.Triangles[x * 3] + prevCount);
                            // For a mirroring transform, the second and third indices swap, so (a,
                            // b, c) becomes (a, c, b).
                            triangles.Add(meshInfo.NativeMesh.Triangles[x * 3 + (shouldFlip ? 2 : 1)] + prevCount);
                            triangles.Add(meshInfo.NativeMesh.Triangles[x * 3 + (shouldFlip ? 1 : 2)] + prevCount);
                        }
                        // Each mesh needs one UV per vertex, or the uv array falls out of step
                        // with vertices for later instances.
                        uv.AddRange(meshInfo.NativeMesh.UV);
                        // Per-instance vertex counts let the continuation give each vertex its
                        // instance's lookup value.
                        verticesCount.Add((meshInfo.NativeMesh.Vertices.Length, mi.Id));
                        edges.AddRange(meshInfo.Edges.Select(t => t + prevCount));
                    }
                }

                var indexFormat = vertices.Count > 65535;

                Vector3[] finalVertices = vertices.ToArray();
                int[] finalTri = triangles.ToArray();
                Vector2[] finalUV = uv.ToArray();
                int[] finalEdges = edges.ToArray();

                return (indexFormat, finalVertices, finalTri, finalUV, finalEdges, verticesCount);

            }).ContinueWith((t) =>
            {
                // Reading t.Result rethrows a failed merge's exception, faulting this continuation
                // and the task Build awaits.
                bool generatedMaterial = false;
                // A missing material is copied from DefaultMaterial and stored for reuse; only the
                // batch that created it adds the register component below.
                if (!_factory.Materials.ContainsKey(MaterialId))
                {
                    _factory.Materials[MaterialId] =
                        new Material(_factory.Options.DefaultMaterial) { name = MaterialId.ToString() };
                    generatedMaterial = true;
                }

                List<Vector2> lookupUVs = new List<Vector2>();
                foreach (var (verticesCount, id) in t.Result.Item6)
                {
                    Vector2Int lookup = WelmeTorRenderControl.GetGlobalInstance().MeshInstanceRegister();

                    BIMManager.AddOrGetMeta<MeshInstanceMeta>(id, new MeshInstanceMeta(lookup, _factory.Materials[MaterialId]), (mimeta) =>
                    {
                        mimeta.GeneratedMaterial = _factory.Materials[MaterialId];
                        mimeta.LookupUV = lookup;
                    });

                    // lookupUVs stays parallel to the merged vertex array, one entry per vertex in
                    // instance order.
                    for (int i = 0; i < verticesCount; ++i)
                    {
                        // Each vertex should knows its appended mesh instance
                        lookupUVs.Add(lookup);
                    }
                }

                Mesh mesh = new Mesh
                {
                    subMeshCount = 1,
                    indexFormat = t.Result.Item1 ? IndexFormat.UInt32 : IndexFormat.UInt16,
                    vertices = t.Result.Item2,
                    triangles = t.Result.Item3,
                    uv = t.Result.Item4
                };
                mesh.SetUVs(4, lookupUVs.ToArray());
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();

                GameObject go = new GameObject() { name = MaterialId.ToString() };
                go.transform.parent = _factory.Options.RendererRoot;

                MeshFilter meshFilter = go.AddComponent<MeshFilter>();
                meshFilter.sharedMesh = mesh;

                GameObject goEdges = new GameObject();
                goEdges.transform.SetParent(go.transform);
                MeshFilter meshFilterEdge = goEdges.AddComponent<MeshFilter>();
                // The edge mesh reuses the merged world-space vertices and lookup values, keeping
                // only the vertices that edges reference.
                meshFilterEdge.sharedMesh = CreateEdgeGo(t.Result.Item2, lookupUVs, t.Result.Item5);

                MeshRenderer renderEdges = goEdges.AddComponent<MeshRenderer>();

                renderEdges.sharedMaterials = new Material[] { _factory.Options.MainLineMaterial, };

                _factory.TotalRenderers++;
                go.layer = LayerMask.NameToLayer("Inspection");
                MeshRenderer renderer = go.AddComponent<MeshRenderer>();
                renderer.sharedMaterials = new Material[] { _factory.Materials[MaterialId], };
                if (generatedMaterial)
                {
                    go.AddComponent<WelmeTorRenderRegisterSubtree>().UseInstanceDataInTexture(true);
                }
                _factory.ProcessedRendererTasks++;

            }, Dispatcher.MainQueueTaskScheduler());
        }

        /// <summary>
        /// Groups consecutive instances while their vertex total stays below MaxNumberOfVertices,
        /// one merge task per group. With a limit of 65535 and meshes of 40000, 30000 and 20000
        /// vertices: 40000 is taken; 70000 is not below the limit, so that batch is sent and the
        /// next starts at 30000; 50000 then fits, giving two batches. A mesh at or over the limit
        /// forms its own batch.
        /// </summary>
        private List<Task> MergeAndBuild()
        {
            List<Task> toStart = new List<Task>();

            //Group mesh instances together
            List<NativeMeshInstance> mergeInstances = new List<NativeMeshInstance>();
            uint totalVertices = 0;


            foreach (NativeMeshInstance mi in MeshInstances)
            {
                if (_factory.NativeMeshes.TryGetValue(mi.MeshId, out NativeMeshInfo meshInfo))
                {

                    //check if total vertices is about total
                    if (meshInfo.NativeMesh.Vertices.Length + (long)totalVertices < _factory.Options.MaxNumberOfVertices)
                    {
                        mergeInstances.Add(mi);
                        totalVertices += (uint)meshInfo.NativeMesh.Vertices.Length;
                    }
                    else
                    {
                        //if not add tasks and reset
                        if (mergeInstances.Count > 0)
                        {
                            toStart.Add(MergeAndBuild(mergeInstances));
                        }

                        //reset merge instances
                        mergeInstances = new List<NativeMeshInstance> { mi };
                        totalVertices = (uint)meshInfo.NativeMesh.Vertices.Length;
                    }
                }
            }

            // Sends the last partial batch; an empty MeshInstances list produces no tasks.
            if (mergeInstances.Count > 0)
            {
                toStart.Add(MergeAndBuild(mergeInstances));
            }

            return toStart;
        }

        /// <summary>
        /// Completes once every batch's GameObjects exist, because each task is the main-thread
        /// continuation; with no batches it completes at once.
        /// </summary>
        public Task Build()
        {
            return Task.WhenAll(MergeAndBuild().ToArray());
        }
    }
}
