/*
 * Builds Unity mesh colliders for triangle-mesh instances in batches. TryAdd and TryUpdate flag
 * instance ids as needing a build, and TryDelete queues ids for removal. Build groups the flagged
 * instances by mesh and converts each mesh's vertices on a worker task, simplifying very large
 * meshes first. It then creates, on the main-queue scheduler, one holder with a MeshFilter and
 * MeshCollider per instance and clears that instance's flag. Converted Unity meshes are cached per
 * mesh id and shared by all instances of that mesh. Queued removals delete instance metadata on
 * the main queue and then leave the removal bag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using WelmeTor.FileStream;
using Debug = UnityEngine.Debug;
using Task = System.Threading.Tasks.Task;
using UnityMeshSimplifier;
using Vector3 = UnityEngine.Vector3;

namespace WelmeTor.UnityApp.LiveLink
{
    public class PhysicsBuilder
    {
        /// <summary>
        /// 65535 is the largest index a 16-bit index buffer can address. Meshes with more vertices
        /// get 32-bit indices in GetUnityMesh.
        /// </summary>
        public const int MaxVerticesCount = 65535;
        private readonly Builder _builder;
        private int _numColliderGenerated;
        /// <summary>
        /// Build does not reset this, so the logged Unity time adds up across every build so far.
        /// </summary>
        private double _unityTime;

        /// <summary>
        /// True means the instance needs a collider built, false means it has been built, and a
        /// missing key means the instance is not tracked.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Boolean> _physicsBuildMap;
        /// <summary>
        /// Ids waiting for their metadata to be deleted on the next Build; only the keys are used.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Boolean> _removeBag;
        /// <summary>
        /// A plain dictionary, read and written only in CreateUnityColliders, which runs in
        /// continuations on the main-queue scheduler.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Guid, UnityEngine.Mesh> _meshCache;

        /// <summary>
        /// Added to from the simplify worker tasks.
        /// </summary>
        private ConcurrentValue<Double> _simplifyTime = new ConcurrentValue<double>(0);

        public PhysicsBuilder(Builder builder)
        {
            _builder = builder;
            _physicsBuildMap = new ConcurrentDictionary<Guid, bool>();
            _removeBag = new ConcurrentDictionary<Guid, bool>();
            _meshCache = new Dictionary<Guid, Mesh>();
        }

        /// <summary>
        /// Flags the instance only when the transport can supply its mesh entry. Otherwise the
        /// instance stays untracked and false is returned. Adding again just re-flags the instance.
        /// </summary>
        public Boolean TryAdd(TriangleMeshInstance instance)
        {
            if (!_builder.Transport.TryGet(instance.MeshId, out TriangleMeshEntry meshEntry, false, false))
                return false;

            _physicsBuildMap[instance.Id] = true;

            return true;
        }


        /// <summary>
        /// Succeeds only if the id is newly queued and was tracked. If the id is already queued,
        /// the build map is left untouched. If it was never tracked, the id stays queued but false
        /// is returned.
        /// </summary>
        public Boolean TryDelete(TriangleMeshInstance instance)
        {
            return _removeBag.TryAdd(instance.Id, true) &&
                   _physicsBuildMap.TryRemove(instance.Id, out _);
        }

        public Boolean TryDelete(Guid id)
        {
            return _removeBag.TryAdd(id, true) &&
                   _physicsBuildMap.TryRemove(id, out _);
        }

        /// <summary>
        /// Re-flags only ids that are already tracked. Unknown ids return false rather than being
        /// added.
        /// </summary>
        public Boolean TryUpdate(TriangleMeshInstance instance)
        {
            if (_physicsBuildMap.TryGetValue(instance.Id, out _))
            {
                _physicsBuildMap[instance.Id] = true;
                return true;
            }

            return false;
        }

        public Task Build()
        {
            _numColliderGenerated = 0;
            _simplifyTime.Value = 0;
            Dictionary<TriangleMesh, List<TriangleMeshInstance>> collidersToCreate =
                new Dictionary<TriangleMesh, List<TriangleMeshInstance>>();

            // Add simple collider colliders
            foreach (var entry in _physicsBuildMap)
            {
                // Instances that are already built, or whose instance or mesh the transport cannot
                // supply, are skipped. Any such instance still flagged is picked up by a later
                // Build.
                if (entry.Value && _builder.Transport.TryGet(entry.Key, out TriangleMeshInstance instance, false,
                        false)
                    && _builder.Transport.TryGet(instance.MeshId, out TriangleMesh mesh, false, false))
                {
                    if (!collidersToCreate.ContainsKey(mesh))
                    {
                        collidersToCreate[mesh] = new List<TriangleMeshInstance>();
                    }

                    collidersToCreate[mesh].Add(instance);
                }
            }

            var tasks = collidersToCreate.Select(x =>
            {
                // Meshes with more than 327670 vertices are simplified to half quality before
                // their colliders are made, and smaller meshes are used as is. In both paths,
                // collider creation runs on the main-queue scheduler.
                if (x.Key.Vertices.Count > 327670)
                {
                    return SimplifyTask(x.Key).ContinueWith(t =>
                    {
                        try
                        {
                            // An empty result skips the whole group. Exceptions, including a
                            // failed simplify surfaced through t.Result, are logged instead of
                            // faulting Build.
                            if (t.Result.vertices == null || t.Result.vertices.Length == 0)
                                return;
                            CreateUnityColliders(t.Result.vertices, t.Result.indices, x.Value.ToArray());
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("[VRC Physics] " + e);
                        }
                    }, Dispatcher.MainQueueTaskScheduler());
                }

                return NewColliderTask(x.Value.ToArray(), x.Key);
            }).ToList();


            // Works from a snapshot so that ids queued while Build runs are not cleared before
            // they are processed. Only the ids in the snapshot are removed from the bag
            // afterwards.
            var removeSnapshot = _removeBag.ToArray();
            Task remoteCollidersTask = Task
                .WhenAll(removeSnapshot
                    .Select(x => Task.Factory.StartNew(() =>
                        {
                            BIMManager.TryDeleteMeta<MeshInstanceMeta>(x.Key);
                        }, CancellationToken.None, TaskCreationOptions.None,
                        Dispatcher.MainQueueTaskScheduler())).ToList())
                .ContinueWith(t =>
                {
                    foreach (var x in removeSnapshot) _removeBag.TryRemove(x.Key, out _);
                });
            tasks.Add(remoteCollidersTask);


            // Followed by creating unity colliders

            return Task.WhenAll(tasks.ToList()).ContinueWith(t =>
            {
                Debug.Log(
                    $"[Builder][Physics]{_numColliderGenerated} colliders generated in {_unityTime}s simplify mesh used {_simplifyTime.Value}s");
            });
        }

        /// <summary>
        /// All instances in a group share one mesh, so the first instance's MeshId names the group.
        /// Once a mesh id is cached, later vertex data passed in for that id is not used.
        /// </summary>
        private void CreateUnityColliders(Vector3[] vertices, Int32[] indices, TriangleMeshInstance[] meshInstances)
        {
            Guid meshId = meshInstances[0].MeshId;
            if (!_meshCache.TryGetValue(meshId, out UnityEngine.Mesh unityMesh))
                _meshCache[meshId] = unityMesh = GetUnityMesh(vertices, indices);
            foreach (TriangleMeshInstance instance in meshInstances)
            {
                CreateUnityCollider(unityMesh, instance);
            }
        }


        private UnityEngine.Mesh GetUnityMesh(Vector3[] vertices, Int32[] indices)
        {
            // The object initializer sets indexFormat before triangles. A mesh with 70000 vertices
            // gets UInt32 indices, so indices above 65535 are accepted.
            var unityMesh = new UnityEngine.Mesh
            {
                indexFormat = vertices.Length > MaxVerticesCount
                    ? UnityEngine.Rendering.IndexFormat.UInt32
                    : UnityEngine.Rendering.IndexFormat.UInt16,
                vertices = vertices,
                triangles = indices
            };
            unityMesh.RecalculateNormals();
            unityMesh.RecalculateBounds();
            return unityMesh;
        }


        private void CreateUnityCollider(UnityEngine.Mesh unityMesh, TriangleMeshInstance instance)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            GameObject holder = new GameObject();
            holder.name = instance.Id.ToString();
            holder.transform.SetParent(_builder.Option.PhysicsRoot.transform, false);
            holder.transform.localPosition = instance.Transform.GetPosition().ToU3DV3();
            // The rotation is rebuilt from the instance's forward and up vectors. Scale is applied
            // separately.
            holder.transform.localRotation =
                Quaternion.LookRotation(instance.Transform.GetForward().ToU3DV3(),
                    instance.Transform.GetUpwards().ToU3DV3());
            holder.transform.localScale = instance.Transform.GetScale().ToU3DV3();
            holder.layer = LayerMask.NameToLayer("Inspection");

            MeshFilter meshFilter = holder.AddComponent<MeshFilter>();
            meshFilter.sharedMesh = unityMesh;

            MeshCollider meshCollider = holder.AddComponent<MeshCollider>();
            meshCollider.sharedMesh = unityMesh;

            // Marks the instance as built, so later Builds skip it until TryAdd or TryUpdate flags
            // it again.
            _physicsBuildMap[instance.Id] = false;


            // An instance with no element id uses its own id as the element key. The element meta
            // wraps the transport's element, or an empty Element if none is found.
            Guid elementId = instance.ElementId == Guid.Empty ? instance.Id : instance.ElementId;
            ElementMeta elementMeta = BIMManager.AddOrGetMeta<ElementMeta>(elementId, new ElementMeta(_builder.Transport.TryGet(elementId, out WelmeTor.BIM.Element element) ? element : new WelmeTor.BIM.Element()));

            // The callback destroys any physics object the meta already holds before pointing it
            // at the new holder, so a rebuild does not leave the old collider object behind.
            BIMManager.AddOrGetMeta<MeshInstanceMeta>(instance.Id, new MeshInstanceMeta(holder, elementMeta),
                miMeta =>
                {
                    miMeta.ElementMeta = elementMeta;
                    if (miMeta.PhysicsGameObject != null) GameObject.Destroy(miMeta.PhysicsGameObject);
                    miMeta.PhysicsGameObject = holder;
                });
            ++_numColliderGenerated;
            watch.Stop();
            _unityTime += watch.Elapsed.TotalSeconds;
        }


        /// <summary>
        /// Runs on the thread pool. It feeds the whole mesh in as one submesh, reduces it at
        /// quality 0.5 and reads back submesh 0.
        /// </summary>
        private Task<(Vector3[] vertices, Int32[] indices)> SimplifyTask(TriangleMesh mesh)
        {
            return Task.Factory.StartNew(() =>
            {
                var watch = new Stopwatch();
                watch.Start();
                var vertices = mesh.Vertices.Select(v => new UnityEngine.Vector3(v.X, v.Y, v.Z))
                    .ToArray();
                var indices = mesh.Indices.ToArray();
                var ratio = 0.5f;

                Debug.Log($"[Physics builder]Mesh {mesh.Id} is too big, vertices count: {vertices.Length}, simplify with quality {ratio}.");
                MeshSimplifier simplifier = new MeshSimplifier()
                {
                    Vertices = vertices
                };

                simplifier.AddSubMeshTriangles(indices);
                simplifier.SimplifyMesh(ratio);

                vertices = simplifier.Vertices;
                indices = simplifier.GetSubMeshTriangles(0);
                watch.Stop();

                Debug.Log(
                    $"[Physics builder]Mesh {mesh.Id} is too big, new vertices count: {vertices.Length}, simplify done.");
                _simplifyTime.Value += watch.Elapsed.TotalSeconds;
                return (vertices, indices);
            });
        }

        /// <summary>
        /// Copies the vertices and indices off the main thread, then creates the Unity objects in a
        /// continuation on the main-queue scheduler.
        /// </summary>
        private Task NewColliderTask(TriangleMeshInstance[] instances, TriangleMesh mesh)

        {
            return Task.Factory.StartNew(() =>
            {
                var vertices = mesh.Vertices.Select(v => new UnityEngine.Vector3(v.X, v.Y, v.Z))
                    .ToArray();
                var indices = mesh.Indices.ToArray();
                return (vertices, indices);
            }).ContinueWith(t =>
            {
                try
                {
                    if (t.Result.vertices == null || t.Result.vertices.Length == 0)
                        return;
                    CreateUnityColliders(t.Result.vertices, t.Result.indices, instances);
                }
                catch (Exception e)
                {
                    Debug.LogError("[VRC Physics] " + e);
                }
            }, Dispatcher.MainQueueTaskScheduler());
        }
    }
}
