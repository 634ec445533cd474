/*
 * Merges the geometry of many registered renderers into a few large meshes, one group of batches
 * per material, to reduce draw calls. AutoCombineRenderProxy calls the static AddInstance. If no
 * AutoCombiner is enabled, the handle is parked until one is. Otherwise the proxy's transform,
 * mesh and materials are read, and meshes that are too large for mergePriority are skipped. Each
 * submesh goes to Combiner, which places it in a batch with vertex room and marks that batch
 * dirty. Every Update, ProcessIfNeeded rebuilds dirty batches as child GameObjects through
 * CombineMeshBurst, a Burst job writing world-space positions, normals, UV0 and UV3, and notifies
 * clients through ICombinedStateChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;
using float2 = Unity.Mathematics.float2;
using float3 = Unity.Mathematics.float3;
using float3x2 = Unity.Mathematics.float3x2;
using float4 = Unity.Mathematics.float4;
using float4x4 = Unity.Mathematics.float4x4;
using Object = UnityEngine.Object;

namespace WelmeTor.UnityApp.Bridge
{
    public class AutoCombiner : MonoBehaviour
    {
        /// <summary>
        /// Receives true once a client's geometry is part of a built combined mesh, and false when
        /// it leaves the combiner or combining is torn down.
        /// </summary>
        public interface ICombinedStateChange
        {
            void CombinedStateChanged(bool isCombined);
        }

        private class Combiner<T> where T : MonoBehaviour, ICombinedStateChange
        {
            /// <summary>
            /// Each PerMaterial appears here at most once, guarded by its dirty flag in SetDirty;
            /// the list is emptied at the end of ProcessIfNeeded.
            /// </summary>
            private readonly List<PerMaterial> _dirtyMat = new List<PerMaterial>();
            private readonly Dictionary<Material, PerMaterial> _matGroups = new Dictionary<Material, PerMaterial>();

            /// <summary>
            /// One submesh of one client; subMeshId is also the index of the material it was
            /// grouped under in the client's material array.
            /// </summary>
            public class SubMeshInstance
            {
                public CombinationBatch batch;
                public T clientRef;
                public Mesh mesh;
                public Matrix4x4 transform;
                public int subMeshId = -1;
            }

            /// <summary>
            /// Every group starts with one batch (see GetMatGroup), so batches is never empty, and
            /// only its last batch receives new instances.
            /// </summary>
            public class PerMaterial
            {
                private int _batchIdCounter;

                public readonly List<CombinationBatch> batches = new List<CombinationBatch>();
                public bool dirty;
                public Material material;

                /// <summary>
                /// Only the last batch is checked: with a limit of 200000 and 150000 vertices
                /// already in it, adding 60000 gives 210000, so a new batch with the next id is
                /// appended. The new batch is returned even if vCount alone exceeds the limit.
                /// </summary>
                public CombinationBatch GetBatchWithSpaceLeft(int vCount, int maxVertexCountPerBatch)
                {
                    var combiner = batches[batches.Count - 1];
                    if (combiner.totalVertexCount + vCount <= maxVertexCountPerBatch)
                    {
                        return combiner;
                    }

                    _batchIdCounter++;
                    combiner = new CombinationBatch(this) {id = _batchIdCounter};
                    batches.Add(combiner);
                    return combiner;
                }
            }

            public class CombinationBatch
            {
                /// <summary>
                /// Keyed by client and submesh index; Dictionary.Add throws if the same pair is
                /// added to one batch twice.
                /// </summary>
                public readonly Dictionary<(T, int), SubMeshInstance> instances = new Dictionary<(T, int), SubMeshInstance>();
                public readonly PerMaterial owner;
                public Mesh combinedMesh;
                public GameObject combinedMeshGameObject;
                public bool dirty;
                public int id;
                public int totalVertexCount;

                public CombinationBatch(PerMaterial parent)
                {
                    owner = parent;
                }

                /// <summary>
                /// Becomes true when ProcessIfNeeded first builds the batch, and false again after
                /// RemoveCombinedBatchObjects.
                /// </summary>
                public bool IsCombined()
                {
                    return combinedMesh != null;
                }
            }

            /// <summary>
            /// Marks both the batch and its material group; the group is queued only on its first
            /// transition to dirty.
            /// </summary>
            private void SetDirty(CombinationBatch p)
            {
                if (p.dirty == false)
                {
                    p.dirty = true;
                }

                if (p.owner.dirty == false)
                {
                    p.owner.dirty = true;
                    _dirtyMat.Add(p.owner);
                }
            }

            public int maxVertexCountPerBatch = 200000;

            public void Cleanup()
            {
            }

            public void SetAllDirty()
            {
                foreach (var i in _matGroups)
                {
                    foreach (var j in i.Value.batches)
                    {
                        SetDirty(j);
                    }
                }
            }

            /// <summary>
            /// Passing a null root selects the teardown branch of ProcessIfNeeded. Batches keep
            /// their instances, so a later SetAllDirty plus an Update rebuilds them.
            /// </summary>
            public void DisableAllCombined()
            {
                SetAllDirty();
                ProcessIfNeeded(null);
            }

            private void AssignToBatch(SubMeshInstance meshInstance, CombinationBatch batch)
            {
                meshInstance.batch = batch;
                // Counts only the submesh's vertices, which is what the per-batch limit compares
                // against.
                batch.totalVertexCount += meshInstance.mesh.GetSubMesh(meshInstance.subMeshId).vertexCount;
                batch.instances.Add((meshInstance.clientRef, meshInstance.subMeshId), meshInstance);
                SetDirty(batch);
            }

            /// <summary>
            /// Destroys the GameObject, with its renderer and filter, and the mesh at once;
            /// clearing the fields makes IsCombined false so the next rebuild creates new ones.
            /// </summary>
            private void RemoveCombinedBatchObjects(CombinationBatch batch)
            {
                Object.DestroyImmediate(batch.combinedMeshGameObject);
                Object.DestroyImmediate(batch.combinedMesh);
                batch.combinedMeshGameObject = null;
                batch.combinedMesh = null;
            }

            /// <summary>
            /// Runs in two phases per dirty material group: consolidating dirty non-tail batches,
            /// then rebuilding dirty batches; a null root instead tears everything down.
            /// </summary>
            public void ProcessIfNeeded(GameObject root)
            {
                foreach (var i in _dirtyMat)
                {
                    if (root == null)
                    {
                        foreach (var batch in i.batches.Where(batch => batch.IsCombined()))
                        {
                            RemoveCombinedBatchObjects(batch);
                            foreach (var j in batch.instances.Values)
                            {
                                j.clientRef.CombinedStateChanged(false);
                            }
                        }

                        // The teardown branch clears only the group flag; batch dirty flags stay
                        // set, so the next rebuild covers those batches.
                        i.dirty = false;
                        continue;
                    }

                    var list = i.batches;
                    // q is fixed before the loop, so the tail batch and any batches appended
                    // during it are not visited. Example: for [A dirty, B clean, C], A's instances
                    // move into C (or a new D if C is full), A is destroyed and nulled, and B is
                    // left alone.
                    for (int q = list.Count - 1, j = 0; j < q; j++)
                    {
                        var batch = list[j];
                        if (batch.dirty == false)
                        {
                            continue;
                        }

                        foreach (var keyValuePair in batch.instances)
                        {
                            var inst = keyValuePair.Value;
                            var newBatch = i.GetBatchWithSpaceLeft(inst.mesh.GetSubMesh(inst.subMeshId).vertexCount, maxVertexCountPerBatch);
                            // The group is still flagged dirty here, so SetDirty inside
                            // AssignToBatch does not append to _dirtyMat while it is being
                            // enumerated. AssignToBatch also updates each instance's batch field,
                            // so its remove closure targets the new batch.
                            AssignToBatch(inst, newBatch);
                        }

                        batch.instances.Clear();
                        RemoveCombinedBatchObjects(batch);
                        list[j] = null;
                    }

                    // Compacts the slots nulled above; the k used in mesh names is the position
                    // after compaction.
                    list.RemoveAll(x => x == null);

                    // After phase one, only the tail batches can still be dirty.
                    for (int k = 0; k < list.Count; k++)
                    {
                        var batch = list[k];
                        if (batch.dirty == false)
                        {
                            continue;
                        }

                        batch.dirty = false;
                        // An emptied batch keeps its list slot but loses its combined objects.
                        if (batch.instances.Count == 0)
                        {
                            RemoveCombinedBatchObjects(batch);
                            continue;
                        }

                        // On first build a child of root is created with the group's material, and
                        // clients are told true only here; later rebuilds do not notify them
                        // again.
                        if (batch.IsCombined() == false)
                        {
                            batch.combinedMesh = new Mesh {name = $"{batch.owner.material.name} combined batch:{batch.id} index:{k}"};

                            batch.combinedMeshGameObject = new GameObject {name = batch.owner.material.name};
                            batch.combinedMeshGameObject.transform.SetParent(root.transform, false);

                            batch.combinedMeshGameObject.AddComponent<MeshRenderer>().sharedMaterial = batch.owner.material;
                            batch.combinedMeshGameObject.AddComponent<MeshFilter>().sharedMesh = batch.combinedMesh;

                            foreach (var keyValuePair in batch.instances)
                            {
                                keyValuePair.Value.clientRef.CombinedStateChanged(true);
                            }
                        }

                        // rebuild mesh
                        var combine = new CombineInstance[batch.instances.Count];
                        int i2 = 0;
                        foreach (var keyValuePair in batch.instances)
                        {
                            combine[i2].mesh = keyValuePair.Value.mesh;
                            combine[i2].subMeshIndex = keyValuePair.Value.subMeshId;
                            combine[i2].transform = keyValuePair.Value.transform;
                            i2++;
                        }

                        // Destroys the previous combined mesh, or the empty placeholder made at
                        // first build, so each batch keeps only one mesh alive.
                        Object.DestroyImmediate(batch.combinedMesh);
                        batch.combinedMesh = CombineMeshBurst(combine);
                        batch.combinedMeshGameObject.GetComponent<MeshFilter>().sharedMesh = batch.combinedMesh;
                    }

                    i.dirty = false;
                }

                _dirtyMat.Clear();
            }

            /// <summary>
            /// Submesh i is paired with material i, and null materials are skipped. Returns a
            /// closure that undoes the registration.
            /// </summary>
            public Action AddInstance(T instance, Mesh mesh, Matrix4x4 transform, Material[] mats)
            {
                var subMeshes = new List<SubMeshInstance>();
                bool resetState = false;
                for (int i = 0; i < mats.Length; i++)
                {
                    var mat = mats[i];
                    if (mat == null)
                    {
                        continue;
                    }

                    var mg = GetMatGroup(mat);
                    var batch = mg.GetBatchWithSpaceLeft(mesh.GetSubMesh(i).vertexCount, maxVertexCountPerBatch);
                    // An already combined batch never notifies its clients again, so the new
                    // client is told true here. Its geometry joins the combined mesh at the next
                    // ProcessIfNeeded, because AssignToBatch marks the batch dirty.
                    if (batch.IsCombined())
                    {
                        resetState = true;
                    }

                    var meshInstance = new SubMeshInstance
                    {
                        clientRef = instance,
                        mesh = mesh,
                        subMeshId = i,
                        transform = transform
                    };
                    AssignToBatch(meshInstance, batch);
                    subMeshes.Add(meshInstance);
                }

                if (resetState)
                {
                    instance.CombinedStateChanged(true);
                }

                // Removes each submesh from whichever batch currently holds it, gives its vertex
                // budget back, and marks that batch for rebuild. The client is then told false so
                // it shows its own renderer again.
                return () =>
                {
                    for (var i = 0; i < subMeshes.Count; i++)
                    {
                        var inst = subMeshes[i];
                        inst.batch.instances.Remove((instance, inst.subMeshId));
                        inst.batch.totalVertexCount -= inst.mesh.GetSubMesh(inst.subMeshId).vertexCount;
                        SetDirty(inst.batch);
                    }

                    instance.CombinedStateChanged(false);
                };
            }

            /// <summary>
            /// Groups are keyed by Material reference. A new group gets one empty batch with id 0,
            /// so GetBatchWithSpaceLeft always has a last batch.
            /// </summary>
            private PerMaterial GetMatGroup(Material mat)
            {
                if (_matGroups.TryGetValue(mat, out var group))
                {
                    return group;
                }

                group = new PerMaterial {material = mat};
                group.batches.Add(new CombinationBatch(group));
                _matGroups.Add(mat, group);
                return group;
            }
        }

        /// <summary>
        /// Each index handles one CombineInstance and writes only its own range of vertices and
        /// indices, given by vertexStart and indexStart, so parallel writes do not overlap. Output
        /// streams: 0 position, 1 normal, 2 UV0, 3 UV3.
        /// </summary>
        [BurstCompile]
        private struct ProcessMeshDataJob : IJobParallelFor
        {
            [ReadOnly] public Mesh.MeshDataArray meshData;
            public Mesh.MeshData outputMesh;

            /// <summary>
            /// These four are freed by the job system when the job completes; bounds is not, so the
            /// caller reads and then disposes it.
            /// </summary>
            [DeallocateOnJobCompletion] [ReadOnly] public NativeArray<int> vertexStart;
            [DeallocateOnJobCompletion] [ReadOnly] public NativeArray<int> indexStart;
            [DeallocateOnJobCompletion] [ReadOnly] public NativeArray<int> subMeshIndex;
            [DeallocateOnJobCompletion] [ReadOnly] public NativeArray<float4x4> transform;

            /// <summary>
            /// Per-instance world-space box, c0 = min and c1 = max, seeded by the caller with
            /// +infinity/-infinity.
            /// </summary>
            public NativeArray<float3x2> bounds;

            // temporary values
#pragma warning disable CS0649
            [NativeDisableContainerSafetyRestriction]
            private NativeArray<float3> _tempVertices;

            [NativeDisableContainerSafetyRestriction]
            private NativeArray<float3> _tempNormals;

            [NativeDisableContainerSafetyRestriction]
            private NativeArray<float2> _tempUVs;

            [NativeDisableContainerSafetyRestriction]
            private NativeArray<float2> _tempAnimationUVs;
#pragma warning restore CS0649

            /// <summary>
            /// Allocates one TempJob entry per instance; must run before the caller fills the
            /// arrays and schedules the job.
            /// </summary>
            public void CreateInputArrays(int meshCount)
            {
                vertexStart = new NativeArray<int>(meshCount, Allocator.TempJob);
                indexStart = new NativeArray<int>(meshCount, Allocator.TempJob);
                subMeshIndex = new NativeArray<int>(meshCount, Allocator.TempJob);
                transform = new NativeArray<float4x4>(meshCount, Allocator.TempJob);
                bounds = new NativeArray<float3x2>(meshCount, Allocator.TempJob);
            }

            public void Execute(int index)
            {
                var mesh = meshData[index];
                var vertexCount = mesh.vertexCount;
                var subMesh = mesh.GetSubMesh(subMeshIndex[index]);
                var verticesInSubMesh = subMesh.vertexCount;
                var transform = this.transform[index];

                var vertexOffset = vertexStart[index];

                // Scratch buffers are sized to the whole source mesh, because the Get calls below
                // read every vertex of it. The loop then copies only the submesh range starting at
                // firstVertex. A buffer is reallocated only when a larger mesh arrives.
                if (!_tempVertices.IsCreated || _tempVertices.Length < vertexCount)
                {
                    if (_tempVertices.IsCreated)
                    {
                        _tempVertices.Dispose();
                    }

                    _tempVertices = new NativeArray<float3>(vertexCount, Allocator.Temp);
                }

                if (!_tempNormals.IsCreated || _tempNormals.Length < vertexCount)
                {
                    if (_tempNormals.IsCreated)
                    {
                        _tempNormals.Dispose();
                    }

                    _tempNormals = new NativeArray<float3>(vertexCount, Allocator.Temp);
                }

                if (!_tempUVs.IsCreated || _tempUVs.Length < vertexCount)
                {
                    if (_tempUVs.IsCreated)
                    {
                        _tempUVs.Dispose();
                    }

                    _tempUVs = new NativeArray<float2>(vertexCount, Allocator.Temp);
                }

                if (!_tempAnimationUVs.IsCreated || _tempAnimationUVs.Length < vertexCount)
                {
                    if (_tempAnimationUVs.IsCreated)
                    {
                        _tempAnimationUVs.Dispose();
                    }

                    _tempAnimationUVs = new NativeArray<float2>(vertexCount, Allocator.Temp);
                }

                mesh.GetVertices(_tempVertices.Reinterpret<Vector3>());
                mesh.GetNormals(_tempNormals.Reinterpret<Vector3>());
                mesh.GetUVs(0, _tempUVs.Reinterpret<Vector2>());
                mesh.GetUVs(3, _tempAnimationUVs.Reinterpret<Vector2>());

                var verticesArray = outputMesh.GetVertexData<Vector3>();
                var normalsArray = outputMesh.GetVertexData<Vector3>(1);
                var uvsArray = outputMesh.GetVertexData<Vector2>(2);
                var animationUVsArray = outputMesh.GetVertexData<Vector2>(3);

                var box = bounds[index];
                var bStart = subMesh.firstVertex;
                for (int i = 0; i < verticesInSubMesh; i++)
                {
                    var vertex = _tempVertices[i + bStart];
                    // Positions use w = 1 so translation applies; normals use w = 0 to ignore
                    // translation and are renormalized because scaling changes their length.
                    vertex = math.mul(transform, new float4(vertex, 1)).xyz;
                    verticesArray[i + vertexOffset] = vertex;

                    var n = _tempNormals[i + bStart];
                    n = math.mul(transform, new float4(n, 0)).xyz;
                    n = math.normalize(n);
                    normalsArray[i + vertexOffset] = n;

                    box.c0 = math.min(box.c0, vertex);
                    box.c1 = math.max(box.c1, vertex);

                    uvsArray[i + vertexOffset] = _tempUVs[i + bStart];
                    animationUVsArray[i + vertexOffset] = _tempAnimationUVs[i + bStart];
                }

                bounds[index] = box;

                // Indices are rebased: the source index minus firstVertex gives the position
                // within the submesh, plus vertexOffset gives the position in the combined buffer.
                // Example: firstVertex 100, source index 105, offset 2000 → 2005.
                var tStart = indexStart[index];
                var subIndexCount = subMesh.indexCount;
                var subIndexOffset = subMesh.indexStart;

                // get the indices and apply the index offset
                var indicesArray = outputMesh.GetIndexData<int>();

                // Source indices may be 16- or 32-bit; the output buffer is always 32-bit.
                if (mesh.indexFormat == IndexFormat.UInt16)
                {
                    var indices = mesh.GetIndexData<ushort>();
                    for (int i = 0; i < subIndexCount; i++)
                    {
                        indicesArray[i + tStart] = vertexOffset + indices[i + subIndexOffset] - bStart;
                    }
                }
                else
                {
                    var indices = mesh.GetIndexData<int>();
                    for (int i = 0; i < subIndexCount; i++)
                    {
                        indicesArray[i + tStart] = vertexOffset + indices[i + subIndexOffset] - bStart;
                    }
                }
            }
        }

        /// <summary>
        /// Handles created while no AutoCombiner is enabled, keyed by proxy so a re-registration
        /// replaces the older handle; drained in OnEnable.
        /// </summary>
        private static readonly Dictionary<AutoCombineRenderProxy, ManagedMeshInstanceHandle> CreatedDuringMissingInstance = new Dictionary<AutoCombineRenderProxy, ManagedMeshInstanceHandle>();

        /// <summary>
        /// Copied into the combiner only when it is created, so later edits do not reach existing
        /// batching.
        /// </summary>
        public int maxVertexCountPerBatch = 200000;
        /// <summary>
        /// The last enabled AutoCombiner; every static registration goes to it.
        /// </summary>
        private static AutoCombiner _instance;
        private Combiner<AutoCombineRenderProxy> _combiner;

        /// <summary>
        /// Example: with 200000 and 0.5, meshes with more than 100000 vertices stay uncombined.
        /// </summary>
        [Tooltip("low values preserve memory, high values reduce more draw calls. Meshes are not combined when meshVertexCount / maxVertexCountPerBatch > mergePriority")]
        [Range(0.05f, 1f)]
        public float mergePriority = .5f;

        public void Update()
        {
            // Does nothing until the first registration creates the combiner.
            _combiner?.ProcessIfNeeded(gameObject);
        }

        public void OnEnable()
        {
            _instance = this;
            // Parked proxies that were destroyed or are inactive fail this filter and are dropped
            // by the Clear below.
            foreach (var handle in CreatedDuringMissingInstance.Where(item => item.Value.userAssetObject && item.Value.userAssetObject.isActiveAndEnabled))
            {
                AddInstance(handle.Value);
            }

            CreatedDuringMissingInstance.Clear();
            // Marks every existing batch for rebuild, since OnDisable tore down their combined
            // objects but kept their instances.
            _combiner?.SetAllDirty();
        }

        public void OnDisable()
        {
            // Combined objects are destroyed and clients re-shown before _instance is cleared;
            // proxies enabled afterwards are parked.
            _combiner?.DisableAllCombined();
            _instance = null;
        }

        public void OnDestroy()
        {
            _combiner?.Cleanup();
        }

        public class ManagedMeshInstanceHandle
        {
            public Action remove;
            public AutoCombineRenderProxy userAssetObject;
        }

        /// <summary>
        /// Returns at once. remove stays null while the handle is parked, and also when
        /// registration fails or the mesh is skipped, so the proxy then keeps drawing itself.
        /// </summary>
        public static ManagedMeshInstanceHandle AddInstance(AutoCombineRenderProxy m)
        {
            var handle = new ManagedMeshInstanceHandle {userAssetObject = m};

            if (_instance == null)
            {
                CreatedDuringMissingInstance[m] = handle;
            }
            else
            {
                _instance.AddInstance(handle);
            }

            return handle;
        }

        private void AddInstance(ManagedMeshInstanceHandle handle)
        {
            var userAssetObject = handle.userAssetObject;
            if (_combiner == null)
            {
                _combiner = new Combiner<AutoCombineRenderProxy>
                {
                    maxVertexCountPerBatch = maxVertexCountPerBatch
                };
            }

            Mesh mesh;
            Matrix4x4 mat;
            Material[] mats;
            // An access failure, for example a client without a MeshFilter, is logged, and the
            // instance is left uncombined.
            try
            {
                mat = userAssetObject.transform.localToWorldMatrix;
                mesh = userAssetObject.MeshFilter.sharedMesh;
                mats = userAssetObject.MeshRenderer.sharedMaterials;
            }
            catch (Exception e)
            {
                Debug.LogError("[AutoCombiner] Could not get mesh instance data: " + e.Message);
                return;
            }

            // The whole mesh's vertex count is compared, not the count of a single submesh.
            if ((float) mesh.vertexCount / maxVertexCountPerBatch > mergePriority)
            {
                return;
            }

            handle.remove = _combiner.AddInstance(userAssetObject, mesh, mat, mats);
            if (handle.remove == null)
            {
                Debug.LogError("unexpected");
            }
        }

        /// <summary>
        /// Fills per-instance offsets, reads all source meshes read-only, and runs the parallel job
        /// into one writable mesh with a single triangle submesh. It then unions the per-instance
        /// bounds and applies the data to a new Mesh.
        /// </summary>
        private static Mesh CombineMeshBurst(CombineInstance[] instances)
        {
            var job = new ProcessMeshDataJob();
            job.CreateInputArrays(instances.Length);

            var meshArray = new List<Mesh>(instances.Length);

            var totalVertexCount = 0;
            var totalIndexCount = 0;
            int index = 0;
            foreach (var cInstance in instances)
            {
                var mesh = cInstance.mesh;

                meshArray.Add(mesh);
                // Running totals give each instance its start: submeshes of 300 and 500 vertices
                // get starts 0 and 300 and a total of 800.
                job.vertexStart[index] = totalVertexCount;
                job.indexStart[index] = totalIndexCount;
                job.subMeshIndex[index] = cInstance.subMeshIndex;
                job.transform[index] = cInstance.transform;

                totalVertexCount += mesh.GetSubMesh(cInstance.subMeshIndex).vertexCount;
                totalIndexCount += (int) mesh.GetIndexCount(cInstance.subMeshIndex);
#pragma warning disable UDA0018
                // Seeds each box so the first vertex sets both min and max.
                job.bounds[index] = new float3x2(new float3(float.PositiveInfinity), new float3(float.NegativeInfinity));
#pragma warning restore UDA0018
                index++;
            }

            // Index i of the mesh data matches job index i because meshArray follows the instance
            // order; a mesh appears once per instance that uses it.
            job.meshData = Mesh.AcquireReadOnlyMeshData(meshArray);
            Mesh.MeshDataArray meshDataOut = Mesh.AllocateWritableMeshData(1);

            job.outputMesh = meshDataOut[0];
            // Always 32-bit, because combined vertex counts can exceed the 16-bit range under the
            // default 200000 limit.
            job.outputMesh.SetIndexBufferParams(totalIndexCount, IndexFormat.UInt32);
#pragma warning disable UDA0018
            job.outputMesh.SetVertexBufferParams(totalVertexCount,
                new VertexAttributeDescriptor(VertexAttribute.Position, dimension: 3),
                new VertexAttributeDescriptor(VertexAttribute.Normal, dimension: 3, stream: 1),
                new VertexAttributeDescriptor(VertexAttribute.TexCoord0, dimension: 2, stream: 2),
                new VertexAttributeDescriptor(VertexAttribute.TexCoord3, dimension: 2, stream: 3));
#pragma warning restore UDA0018
            // Runs one instance per index, with four indices per work batch.
            var jh = job.Schedule(index, 4);

            var combinedMesh = new Mesh {name = "CombinedMesh"};

            // Built while the job runs; bounds are filled in after Complete.
            var sm = new SubMeshDescriptor(0, totalIndexCount, MeshTopology.Triangles)
            {
                firstVertex = 0,
                vertexCount = totalVertexCount,
            };

            jh.Complete();

            // Batches with no instances are never rebuilt, so at least one box contributes and the
            // union is finite whenever a source submesh has vertices.
            var box = new float3x2(new float3(float.PositiveInfinity), new float3(float.NegativeInfinity));

            for (int i = 0; i < index; i++)
            {
                var box2 = job.bounds[i];
                box.c0 = math.min(box.c0, box2.c0);
                box.c1 = math.max(box.c1, box2.c1);
            }

            // Bounds takes a center and a size, both derived from the min and max corners.
            sm.bounds = new Bounds((box.c0 + box.c1) / 2, box.c1 - box.c0);
            job.outputMesh.subMeshCount = 1;
            job.outputMesh.SetSubMesh(0, sm,
                MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers
            );

            // Bounds recalculation is disabled here and on the submesh, so the computed bounds are
            // assigned explicitly below. This call also disposes meshDataOut.
            Mesh.ApplyAndDisposeWritableMeshData(meshDataOut, new[] {combinedMesh},
                MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers
            );

            combinedMesh.bounds = sm.bounds;

            // The read-only mesh data and bounds are not freed automatically, unlike the job's
            // other input arrays.
            job.meshData.Dispose();

            job.bounds.Dispose();

            return combinedMesh;
        }
    }
}
