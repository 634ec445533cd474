/*
 * Provides the base for transports that expose a Resources store and cache mesh entries, meshes
 * and mesh instances in concurrent dictionaries keyed by Guid. Lookups of these three kinds check
 * the cache first and fall back to Resources, with flags to refresh one id or reload the whole
 * cache. Other data kinds and all writes go straight to Resources. Subclasses supply server and
 * client start and close plus batch queueing, and ProcessBatchJob raises received batches through
 * OnReceiveBatchJob.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using WelmeTor.BIM;

namespace WelmeTor.FileStream
{
    public abstract class Transport : IDisposable
    {
        /// <summary>
        /// Backing store for every lookup and write. Dispose releases it, and
        /// PipeTransport.CloseServer does too.
        /// </summary>
        public readonly Resources Resources;

        protected Transport(Resources resources, EventHandler<Batch> onReceiveBatchJob = null)
        {
            Resources = resources;
            OnReceiveBatchJob = onReceiveBatchJob;
        }

        public abstract void StartServer();
        public abstract void CloseServer();
        public abstract void EnqueueBatch(Batch batch);
        public abstract void StartClient();
        public abstract void CloseClient();

        /// <summary>
        /// Only the TriangleMesh-family TryGet overloads fill these caches. AddOrUpdate and Delete
        /// do not touch them, so a cached value reflects Resources as of its last load.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TriangleMeshEntry> _meshEntries = new ConcurrentDictionary<Guid, TriangleMeshEntry>();
        private readonly ConcurrentDictionary<Guid, TriangleMesh> _meshes = new ConcurrentDictionary<Guid, TriangleMesh>();
        private readonly ConcurrentDictionary<Guid, TriangleMeshInstance> _meshInstances = new ConcurrentDictionary<Guid, TriangleMeshInstance>();

        /// <summary>
        /// Returns the cached entry on a hit. With forceUpdateCache it re-reads this id from
        /// Resources. With fullReload it first replaces the whole cache with every entry Resources
        /// lists.
        /// </summary>
        public virtual bool TryGet(Guid id, out TriangleMeshEntry entry, bool forceUpdateCache = false, bool fullReload = false)
        {
            if (fullReload)
            {
                _meshEntries.Clear(); // prune cache
                // load everything in cache first
                Resources.TryGetAll(out IEnumerable<TriangleMeshEntry> entries);
                foreach (TriangleMeshEntry entryInList in entries) {
                    _meshEntries[entryInList.Id] = entryInList;
                }
            }

            if (!_meshEntries.ContainsKey(id) || forceUpdateCache)
            {
                if (!Resources.TryGet(id, out entry)) // get it fresh from folder-based data structure
                {
                    // A failed read drops the id, so later calls miss instead of returning an
                    // entry that Resources no longer has.
                    _meshEntries.TryRemove(id, out TriangleMeshEntry _);
                    return false;
                }
                _meshEntries[id] = entry;
                return true;
            }

            entry = _meshEntries[id];
            return true;
        }

        public virtual bool TryGet(Guid id, out TriangleMesh mesh, bool forceUpdateCache = false, bool fullReload = false)
        {
            // Fast path: a cache hit with neither flag set. Otherwise a mesh needs its entry, so
            // both flags are passed down to the entry lookup before Resources loads the mesh from
            // that entry.
            if (!fullReload && !forceUpdateCache && _meshes.ContainsKey(id))
            {
                return _meshes.TryGetValue(id, out mesh);
            }

            if (fullReload)
            {
                // Only the mesh cache is cleared here. Meshes are refilled one id at a time, while
                // the nested entry call refills the entry cache in full.
                _meshes.Clear();
            }

            if (TryGet(id, out TriangleMeshEntry entry, forceUpdateCache, fullReload) && Resources.TryGet(entry, out mesh))
            {
                _meshes[id] = mesh;
                return true;
            }

            // Reached when either the entry or the mesh load fails. Removing the id stops the
            // cache from serving a mesh whose entry is gone.
            _meshes.TryRemove(id, out TriangleMesh _);
            mesh = null;
            return false;
        }

        /// <summary>
        /// Uses the same cache pattern as the entry overload, applied to mesh instances.
        /// </summary>
        public virtual bool TryGet(Guid id, out TriangleMeshInstance meshInstance, bool forceUpdateCache = false, bool fullReload = false)
        {
            if (fullReload)
            {
                _meshInstances.Clear(); // prune cache
                                        // load everything in cache first
                Resources.TryGetAll(out IEnumerable<TriangleMeshInstance> meshInstances);
                foreach (TriangleMeshInstance meshInstanceInList in meshInstances)
                {
                    _meshInstances[meshInstanceInList.Id] = meshInstanceInList;
                }
            }

            if (!_meshInstances.ContainsKey(id) || forceUpdateCache)
            {
                if (!Resources.TryGet(id, out meshInstance)) // get it fresh from folder-based data structure
                {
                    _meshInstances.TryRemove(id, out TriangleMeshInstance _);
                    return false;
                }
                _meshInstances[id] = meshInstance;
                return true;
            }

            meshInstance = _meshInstances[id];
            return true;
        }
        /// <summary>
        /// Materials, assets and BIM data are not cached, so each call reads from Resources.
        /// </summary>
        public virtual bool TryGet(Guid id, out Material material)
        {
            return Resources.TryGet(id, out material);
        }
        public virtual bool TryGet(string fileName, out Asset asset)
        {
            return Resources.TryGet(fileName, out asset);
        }
        public virtual bool TryGet(Guid id, out BimData bimData)
        {
            return Resources.TryGet(id, out bimData);
        }
        public virtual bool TryGet<T>(Guid id, out T bimDataChild) where T : BimData
        {
            return Resources.TryGet(id, out bimDataChild);
        }
        /// <summary>
        /// These counts are passed through unchanged from Resources.
        /// </summary>
        public int TryGet(Guid elementId, out IEnumerable<Guid> meshInstanceIds)
        {
            return Resources.TryGet(elementId, out meshInstanceIds);
        }
        public int TryGet(IEnumerable<Guid> elementIds, out IEnumerable<Element> elements)
        {
            return Resources.TryGet(elementIds, out elements);
        }
        public int TryGet(IEnumerable<Guid> elementIds, out Dictionary<Guid, List<Guid>> elementIdToMeshInstanceIds)
        {
            return Resources.TryGet(elementIds, out elementIdToMeshInstanceIds);
        }
        public int TryGet(IEnumerable<Guid> elementIds, out Dictionary<Guid, List<TriangleMeshInstance>> elementIdToMeshInstances)
        {
            return Resources.TryGet(elementIds, out elementIdToMeshInstances);
        }
        public int TryGetAll<T>(out IEnumerable<T> bimDataChildren) where T : BimData
        {
            return Resources.TryGetAll(out bimDataChildren);
        }

        /// <summary>
        /// Passing a HashSet selects this overload over the IEnumerable one. It reads only the
        /// mesh-instance cache, not Resources, so it sees only instances loaded by earlier TryGet
        /// calls. For example, cached instances A and B on element E and C on element F, queried
        /// with {E}, give {E: [A, B]} and return 1, the number of elements found.
        /// </summary>
        public int TryGet(HashSet<Guid> ids, out Dictionary<Guid, List<Guid>> elementIdToMeshInstanceIds)
        {
            elementIdToMeshInstanceIds = new Dictionary<Guid, List<Guid>>();
            foreach (KeyValuePair<Guid, TriangleMeshInstance> pair in _meshInstances)
            {
                if (ids.Contains(pair.Value.ElementId))
                {
                    if (!elementIdToMeshInstanceIds.TryGetValue(pair.Value.ElementId, out List<Guid> ids_))
                    {
                        elementIdToMeshInstanceIds[pair.Value.ElementId] = new List<Guid>();
                        ids_ = elementIdToMeshInstanceIds[pair.Value.ElementId];
                    }
                    ids_.Add(pair.Key);
                }
            }
            return elementIdToMeshInstanceIds.Count;
        }

        /// <summary>
        /// Writes go only to Resources. Use forceUpdateCache or fullReload on a later TryGet to see
        /// them through the caches.
        /// </summary>
        public virtual void AddOrUpdate(IEnumerable<TriangleMesh> meshes)
        {
            Resources.AddOrUpdate(meshes);
        }
        public virtual void AddOrUpdate(IEnumerable<TriangleMeshInstance> meshInstances)
        {
            Resources.AddOrUpdate(meshInstances);
        }
        public virtual void AddOrUpdate(IEnumerable<Material> materials)
        {
            Resources.AddOrUpdate(materials);
        }
        public virtual void AddOrUpdate(IEnumerable<BimData> bimDatas)
        {
            Resources.AddOrUpdate(bimDatas);
        }
        public virtual void AddOrUpdate(IEnumerable<Asset> assets)
        {
            Resources.AddOrUpdate(assets);
        }
        public virtual void Delete(IEnumerable<TriangleMeshInstance> meshInstances)
        {
            Resources.Delete(meshInstances);
        }
        public virtual void Delete(IEnumerable<BimData> bimDatas)
        {
            Resources.Delete(bimDatas);
        }
        public event EventHandler<Batch> OnReceiveBatchJob;
        public void ProcessBatchJob(Batch batch)
        {
            // The null-conditional invoke makes a batch with no subscribers a no-op.
            OnReceiveBatchJob?.Invoke(this, batch);
        }

        public virtual void Dispose()
        {
            // Disposes Resources only. The caches keep their contents.
            Resources?.Dispose();
        }
    }
}
