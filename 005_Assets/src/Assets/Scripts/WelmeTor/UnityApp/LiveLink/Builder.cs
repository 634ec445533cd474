/*
 * Turns change batches from a file or pipe transport into built renderers, physics and BIM
 * metadata. Transport callbacks and the procedural loader's load event both feed
 * OnReceivedBatchJob, which numbers and queues each batch; the first arrival starts a throttle
 * loop that drains the queue in ProcessQueuedBatch once a one-second gap passes with no new batch.
 * A drain keeps only the last action per id, applies each through ProcessData to the normal or
 * procedural renderers and the physics builder, then calls Build. Build runs all builders plus an
 * optional property reload and reports back on the main-thread scheduler. A new drain is refused
 * while the previous BuildTask is still running, so queued batches wait for a later tick.
 */
using System.Linq;
using System.Collections.Concurrent;
using UnityEngine;
using WelmeTor.FileStream;
using System.Collections.Generic;
using WelmeTor.BIM;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.IO;
using static ProceduralMesh;


namespace WelmeTor.UnityApp.LiveLink
{
    /// <summary>
    /// Running the file transport and build
    /// auto update when new batch job arrive
    /// </summary>
    public class Builder : IDisposable
    {
        public BuilderOption Option { get; }
        public Transport Transport { get; }

        public Task BuildTask { get; private set; }
        public Renderers Renderers => _renderers;
        private readonly Renderers _renderers;

        /// <summary>
        /// Holds only instances that arrive in ProceduralBatch jobs; _renderers holds the rest, and
        /// Build builds both side by side.
        /// </summary>
        private readonly Renderers _proceduralRenderers;
        private readonly PhysicsBuilder _physicsBuilder;

        /// <summary>
        /// Called on the main-thread scheduler after each build with the updated property ids (null
        /// when the build comes from a drain) and the batch number.
        /// </summary>
        private readonly Action<Guid[], int> _onBuildFinished;

        /// <summary>
        /// _changeLock serializes Build, _buildTaskLock serializes queue draining, and countLock
        /// guards the batch counter together with enqueueing.
        /// </summary>
        private readonly object _changeLock = new object();
        private readonly object _buildTaskLock = new object();
        /// <summary>
        /// Ids already forwarded as procedural load batches, used to drop repeats; an update or
        /// delete removes the id so the instance can be loaded again.
        /// </summary>
        private HashSet<Guid> _loadedProceduralInstances = new HashSet<Guid>();
        /// <summary>
        /// Each entry pairs the running batch number with its batch; the key is not read when
        /// draining, so queue order alone decides processing order.
        /// </summary>
        private ConcurrentQueue<KeyValuePair<int, Batch>> _batchQueue = new ConcurrentQueue<KeyValuePair<int, Batch>>();

        /// <summary>
        /// Running count of received batches that is never reset; the value 1 marks the first
        /// batch, which starts the throttle loop.
        /// </summary>
        private int _batchCount;
        /// <summary>
        /// Time of the latest arrival; the throttle loop drains only once this is older than its
        /// interval.
        /// </summary>
        private DateTime _lastTask;
        private DateTime _lastProcess;

        /// <summary>
        /// Seconds spent on transport fetches and on renderer or physics logic during one drain;
        /// both are reset at the start of each drain.
        /// </summary>
        private ConcurrentValue<double> _processTimer = new ConcurrentValue<double>(0);
        private ConcurrentValue<double> _processLogicTimer = new ConcurrentValue<double>(0);

        private object countLock = new object();
       
        /// <summary>
        /// Seconds spent building metas and fetching BIM records during one property reload; both
        /// are reset in GetPropetyTasks.
        /// </summary>
        private ConcurrentValue<double> _metaGenerateTime = new ConcurrentValue<double>(0);
        private ConcurrentValue<double> _propetyGetTime = new ConcurrentValue<double>(0);

        public Builder(BuilderOption option, string directoryPath, Action<Guid[], int> onBuildFinished = null, Action<string> onStatusUpdate = null)
        {
            Option = option;
            _renderers = new Renderers(this);
            _proceduralRenderers = new Renderers(this);
            _physicsBuilder = new PhysicsBuilder(this);
            _onBuildFinished = onBuildFinished;

            if (option.UseProcedural)
            {
                // send added/updated procedural mesh to builder
                ProceduralLoader.Instance.OnRequireLoadMeshInstances += this.ReceiveLoadMeshInstanceBatch;
            }

            if (Option.LoadFromFile)
            {
                // A folder counts as legacy when resources.data is missing but manifest.json is
                // present; the flag is taken before the transport exists, and conversion runs
                // afterwards using the transport's Resources.
                bool hasLegacyManifest = !File.Exists(Path.Combine(directoryPath, "resources.data")) && File.Exists(Path.Combine(directoryPath, "manifest.json"));


                Transport = new FileTransport(directoryPath, OnReceivedBatchJob);

                // Transport has the Resources array
                if (hasLegacyManifest) { LegacyFormatConverter.TryConvertFormat(directoryPath, Transport.Resources, onStatusUpdate); }

            }
            else
            {
                Transport = new PipeTransport(directoryPath, OnReceivedBatchJob);
            }

            // Started only after the builders, the batch callback and any procedural subscription
            // are in place.
            Transport.StartClient();
        }

        #region receive procedural instances from triangle Mesh builder

        /// <summary>
        /// Mutates the caller's set: ids that are already loaded are removed, and the rest are
        /// marked loaded and queued as one AddTriangleMeshInstance procedural batch. Example:
        /// incoming {A, B} with A already loaded queues a batch of just B; incoming {A} queues
        /// nothing.
        /// </summary>
        private void ReceiveLoadMeshInstanceBatch(HashSet<Guid> instances)
        {
            // remove all instances that are already loaded
            instances.RemoveWhere(x => _loadedProceduralInstances.Contains(x));
            if (instances.Count == 0)
            {
                return;
            }
            UnityEngine.Debug.Log("[Builder] Procedural load " + instances.Count + " instances");
            foreach (var instance in instances)
            {
                _loadedProceduralInstances.Add(instance);
            }
            this.OnReceivedBatchJob(this, new ProceduralBatch(BatchAction.AddTriangleMeshInstance, instances.ToArray()));
        }

        private void ReceiveUnloadMeshInstanceBatch(HashSet<Guid> instances)
        {
        }
        #endregion

        #region Transport 

        /// <summary>
        /// Process the idle data from transport
        /// </summary>
        private void ProcessQueuedBatch()
        {
            // Held for the whole drain and the Build call, so two throttle ticks cannot drain or
            // build at the same time.
            lock (_buildTaskLock)
            {
                var data = new Dictionary<Guid, BatchAction>();
                var proceduralData = new Dictionary<Guid, BatchAction>();

                // While the previous build is running, the queue is left untouched and the
                // throttle loop retries on its next tick.
                if (CanBuild() == false) return;
                
                // Merging keeps only the last action per id within each kind. For example, Add
                // then Delete of id A in two batches leaves data[A] = Delete, so each id is
                // processed once.
                while (_batchQueue.TryDequeue(out var keyPair))
                {
                    Batch batch = keyPair.Value;

                    foreach (var id in batch.Ids)
                    {
                        if (batch is ProceduralBatch)
                        {
                            proceduralData[id] = batch.Action;
               } else {
                            data[id] = batch.Action;
                        }
                    }
                }

                UnityEngine.Debug.Log("[Builder] Normal batch data " + data.Count + " procedural batch data" + proceduralData.Count);

                if (data.Count == 0 && proceduralData.Count == 0)
                {
                    return;
                }

                // True when only procedural batches arrived; in that case the global mesh meta is
                // not fetched and Build skips the property reload.
                bool clearGlobal = data.Count == 0;
                if (!clearGlobal)
                {
                    // get the transport meta for global resource mesh
                    // to continue the incoming mesh instances
                    this.Transport.TryGet(Guid.Empty, out TriangleMeshInstance _, false, true);
                    this.Transport.TryGet(Guid.Empty, out TriangleMesh _, false, true);
                    this.Transport.TryGet(Guid.Empty, out TriangleMeshEntry _, false, true);
                }

                var stopWatch = new Stopwatch();
                stopWatch.Start();

                _processTimer.Value = 0;
                _processLogicTimer.Value = 0;

                // Normal items are applied before procedural ones, and both sets are applied
                // before a single Build.
                foreach (var item in data)
                {
                    this.ProcessData(item.Key, item.Value);
                }

                foreach (var item in proceduralData)
                {
                    this.ProcessData(item.Key, item.Value, true);
                }

                stopWatch.Stop();
                 UnityEngine.Debug.Log("[Builder] Batch processed in " + stopWatch.Elapsed.TotalSeconds + "s transport time: " + _processTimer.Value + "s logic time: " + _processLogicTimer.Value + "s");

                // Reports the latest received batch number, which can be higher than the last
                // batch drained if more arrived after the queue was emptied.
                Build(out _, _batchCount, reloadProperties: !clearGlobal);
                _lastProcess = DateTime.Now;
            }
        }

        /// <summary>
        /// Applies one merged action to the renderers, the physics builder and the procedural
        /// loader. isProcedural marks ids from ProceduralBatch jobs, which go to
        /// _proceduralRenderers instead of _renderers.
        /// </summary>
        private void ProcessData(Guid id, BatchAction action, bool isProcedural = false)
        {
            Stopwatch stopWatch;

            switch (action)
            {
                case BatchAction.AddTriangleMeshInstance:
                    {

                        stopWatch = new Stopwatch();
                        stopWatch.Start();

                        if (this.Transport.TryGet(id, out TriangleMeshInstance instance) &&
                            this.Transport.TryGet(instance.MeshId, out TriangleMesh mesh) )
                        {
                            // if option use procedural, add all user created mesh instance procedural mesh
                            // which is mesh that have vertex count less than a thredhold
                            if (
                                this.Option.UseProcedural &&
                                !isProcedural &&
                                ProceduralLoader.Instance.TryAddOrUpdateMeshInstance(
                                    id,
                                    instance.Transform.GetPosition().ToU3DV3(),
                                    mesh.CalculateBoundingBox().ToU3DBounds(),
                                    mesh.Vertices.Count)
                            )
                            {
                                // The loader took the instance, so renderers and physics are
                                // skipped here, and this item's fetch time is not added to
                                // _processTimer.
                                break;
                            }
                            stopWatch.Stop();
                            _processTimer.Value += stopWatch.Elapsed.TotalSeconds;

                            stopWatch.Restart();

                            // Procedural batches skip the loader check above and go straight to
                            // _proceduralRenderers; physics is added in both cases.
                            if (isProcedural)
                            {
                                _proceduralRenderers.TryAdd(instance);
                            }
                            else
                            {
                                _renderers.TryAdd(instance);
                            }

                            _physicsBuilder.TryAdd(instance);

                            stopWatch.Stop();
                            _processLogicTimer.Value += stopWatch.Elapsed.TotalSeconds;
                        }

                        break;
                    }

                case BatchAction.UpdateTriangleMeshInstance:
                    {
                        if (
                            this.Transport.TryGet(id, out TriangleMeshInstance instance) &&
                            this.Transport.TryGet(instance.MeshId, out TriangleMesh mesh)
                        )
                        {
                            // The instance is removed from both renderer sets because it may sit
                            // in either; the update then decides afresh where it belongs.
                            _proceduralRenderers.TryDelete(instance);
                            _renderers.TryDelete(instance);
                            if (this.Option.UseProcedural)
                            {
                                // Forgetting the id lets a later procedural load of the same
                                // instance pass the duplicate filter in
                                // ReceiveLoadMeshInstanceBatch.
                                _loadedProceduralInstances.Remove(id);
                            }
                            // try to add the procedural mesh if the mesh vertex count is less then threadhold
                            if (
                                this.Option.UseProcedural &&
                                ProceduralLoader.Instance.TryAddOrUpdateMeshInstance(
                                    id,
                                    instance.Transform.GetPosition().ToU3DV3(),
                                    mesh.CalculateBoundingBox().ToU3DBounds(),
                                    mesh.Vertices.Count)
                            )
                            {
                                // The procedural loader now holds this instance, so its physics
                                // entry is dropped rather than updated.
                                _physicsBuilder.TryDelete(instance);
                                break;
                            }
                            // An update that the loader declines always lands in _renderers, even
                            // when it came from a procedural batch.
                            _renderers.TryAdd(instance);
                            _physicsBuilder.TryUpdate(instance);
                        }

                        break;
                    }

                case BatchAction.DeleteTriangleMeshInstance:

                    // A normal delete asks the loader to drop the instance; a procedural delete
                    // removes it from _proceduralRenderers directly.
                    if (this.Option.UseProcedural)
                    {
                        if (isProcedural == false)
                        {
                            ProceduralLoader.Instance.RemoveMeshInstance(id);
                        } else
                        {
                            _proceduralRenderers.TryDelete(id);
                        }
                        _loadedProceduralInstances.Remove(id);
                    }
                    // TryDelete on _renderers always runs first; physics is removed when that
                    // delete succeeded or when the id came from a procedural batch.
                    if (_renderers.TryDelete(id) || isProcedural)
                    {
                        _physicsBuilder.TryDelete(id);
                    }

                    break;

                case BatchAction.UpdateMaterial:

                    _renderers.UpdateMaterial(id);

                    break;

                // BIM record changes need no per-id work, because Build reloads all properties
                // whenever normal data was present.
                case BatchAction.AddBimData:
                case BatchAction.UpdateBimData:
                case BatchAction.DeleteBimData:

                    break;
                default:

                    UnityEngine.Debug.LogWarning("Unknown batch action");

                    break;
            }
        }

        /// <summary>
        /// Running on file watdog thread, skip busy status and merge to single batch
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="batch"></param>
        private void OnReceivedBatchJob(object sender, Batch batch)
        {
            // Runs on the transport's thread and on the procedural loader's event; the lock keeps
            // the counter and the queue order in step.
            lock (countLock)
            {
                _batchCount++;
                UnityEngine.Debug.Log("[Builder] Receiving Batch: " + _batchCount);
                _batchQueue.Enqueue(new KeyValuePair<int, Batch>(_batchCount, batch));
                _lastTask = DateTime.Now;

                // Only the very first batch starts the throttle loop, which keeps rescheduling
                // itself; later batches just join the queue.
                if (_batchCount == 1)
                {
                    ThrottleBatchJob(1000);
                }
            }
        }

        /// <summary>
        /// Debounce loop: sleep, then drain only if no batch arrived during the last interval. With
        /// 1000 ms, batches arriving every 500 ms keep deferring the drain until a full second
        /// passes with none. The continuation restarts the loop whatever the tick's outcome, so a
        /// failing tick does not stop later ones.
        /// </summary>
        private void ThrottleBatchJob(int time)
        {
            Task.Factory.StartNew(() =>
           {
               Thread.Sleep(time);
               if ((DateTime.Now - _lastTask).TotalMilliseconds > time && _batchQueue.Count > 0)
               {
                   ProcessQueuedBatch();
               }
           }).ContinueWith(t =>
           {
               ThrottleBatchJob(time);
           });
        }

        #endregion

        private bool CanBuild()
        {
            // Allows a new drain when no build has started yet or when the last one has ended in
            // any state.
            return BuildTask == null || BuildTask.IsCompleted || BuildTask.IsCanceled || BuildTask.IsFaulted ;
        }

        /// <summary>
        /// Starts the procedural renderer, renderer and physics builds, plus the property reload
        /// when requested, and stores their combined task as BuildTask, which gates the next drain.
        /// The _batchCount parameter hides the field and is used only for logging and the callback.
        /// </summary>
        public void Build(out Task buildTask, int _batchCount, Guid[] updatedProperties = null, bool reloadProperties = true)
        {
            UnityEngine.Debug.Log("[Builder] Prepare to build for batch: " + _batchCount);

            lock (_changeLock)
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                List<Task> tasks = new List<Task>();
                tasks.Add(_proceduralRenderers.Build());
                tasks.Add(_renderers.Build());
                tasks.Add(_physicsBuilder.Build());
                if (reloadProperties)
                {
                    tasks.Add(GetPropetyTasks());
                }

                // The property task is included, so BuildTask ends only after every main-thread
                // meta continuation has run, and SetDataLayer below sees all metas.
                BuildTask = Task.WhenAll(tasks);
                buildTask = BuildTask;

                // Runs on the main-thread scheduler whether the build succeeded or failed, so the
                // stopwatch measures up to the moment this continuation runs.
                buildTask.ContinueWith(x =>
                {
                    stopWatch.Stop();
                    UnityEngine.Debug.Log("[Builder] Build finished for batch " + _batchCount + " in " + stopWatch.Elapsed.TotalSeconds + "s");
                    if (reloadProperties) BIMManager.Instance?.SetDataLayer(this);
                    _onBuildFinished?.Invoke(updatedProperties, _batchCount);

                }, Dispatcher.MainQueueTaskScheduler());

            }
        }
        /// <summary>
        /// Fetches every record of type T on a pool thread and returns the count with the records.
        /// Fetch time from the concurrent fetches adds up in _propetyGetTime, so the total can
        /// exceed wall time.
        /// </summary>
        private Task<(int, IEnumerable<T>)> GetSQLTask<T>() where T : BimData
        {
            return Task.Factory.StartNew(() =>
            {
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                int count = Transport.TryGetAll<T>(out IEnumerable<T> result);
                stopWatch.Stop();
                _propetyGetTime.Value += stopWatch.Elapsed.TotalSeconds;
                return (count, result);
            });
        }

        /// <summary>
        /// Fetches eight BIM record kinds concurrently and registers one meta per record through
        /// BIMManager.AddOrGetMeta on the main-thread scheduler, mostly with a callback that sets
        /// the meta's BIMData to the fetched record. The returned task ends after all registrations
        /// and the timing log.
        /// </summary>
        public Task GetPropetyTasks()
        {
            _propetyGetTime.Value = 0;
            _metaGenerateTime.Value = 0;

            return Task.WhenAll(new List<Task>()
            {
                GetSQLTask<Element>().ContinueWith(t =>
                {
                    // A zero count skips both the loop and the timing.
                    if (t.Result.Item1 > 0)
                    {
                        var stopWatch = new Stopwatch();
                        stopWatch.Start();
                        foreach (var element in t.Result.Item2)
                        {
                            BIMManager.AddOrGetMeta(element.Id, new ElementMeta(element), (em =>
                            {
                                em.BIMData = element;
                            }));
                        }
                        stopWatch.Stop();

                        _metaGenerateTime.Value += stopWatch.Elapsed.TotalSeconds;
                    }

                }, Dispatcher.MainQueueTaskScheduler()),

                // project data: the master project places the levels' elevations (BIMManager.MasterProject)
                GetSQLTask<Project>().ContinueWith(t =>
                {
                    // The second ProjectMeta argument is true only when ID equals ProjectID.
                    // Project and collection registration is not timed.
                    foreach (var project in t.Result.Item2)
                        BIMManager.AddOrGetMeta(project.Id, new ProjectMeta(project, project.ID == project.ProjectID), meta => meta.BIMData = project);
                }, Dispatcher.MainQueueTaskScheduler()),

                // the collections (the layers)
                GetSQLTask<Collection>().ContinueWith(t =>
                {
                    foreach (var collection in t.Result.Item2)
                        BIMManager.AddOrGetMeta(collection.Id, new CollectionMeta(collection), meta => meta.BIMData = collection);
                }, Dispatcher.MainQueueTaskScheduler()),

                // level data
                GetSQLTask<Level>().ContinueWith(t =>
                {
                    if (t.Result.Item1 > 0)
                    {
                        var stopWatch = new Stopwatch();
                        stopWatch.Start();
                        foreach (var rawl in t.Result.Item2)
                        {
                            BIMManager.AddOrGetMeta(rawl.Id, new LevelMeta(rawl), (glm =>
                            {
                                glm.BIMData = rawl;
                            }));
                        }
                        stopWatch.Stop();
                        _metaGenerateTime.Value += stopWatch.Elapsed.TotalSeconds;
                    }
                }, Dispatcher.MainQueueTaskScheduler()),

                GetSQLTask<Viewport>().ContinueWith(t =>
                {

                    if (t.Result.Item1 > 0)
                    {
                        var stopWatch = new Stopwatch();
                        stopWatch.Start();
                        foreach (var data in t.Result.Item2)
                        {
                            BIMManager.AddOrGetMeta(data.Id, new ViewportMeta(data), (meta =>
                            {
                                meta.BIMData = data;
                            }));
                        }
                        stopWatch.Stop();
                        _metaGenerateTime.Value += stopWatch.Elapsed.TotalSeconds;
                    }
                }, Dispatcher.MainQueueTaskScheduler()),

                GetSQLTask<GraphicOverride>().ContinueWith(t =>
                {
                    if (t.Result.Item1 > 0)
                    {
                        var stopWatch = new Stopwatch();
                        stopWatch.Start();
                        foreach (var data in t.Result.Item2)
                        {
                            BIMManager.AddOrGetMeta(data.Id, new GraphicOverrideMeta(data), (meta =>
                            {
                                meta.BIMData = data;
                            }));
                        }
                        stopWatch.Stop();
                        _metaGenerateTime.Value += stopWatch.Elapsed.TotalSeconds;
                    }
                }, Dispatcher.MainQueueTaskScheduler()),

                GetSQLTask<RPC>().ContinueWith(t =>
                {
                    if (t.Result.Item1 > 0)
                    {
                        var stopWatch = new Stopwatch();
                        stopWatch.Start();
                        foreach (var rawData in t.Result.Item2)
                        {
                            // RPC metas get no callback, so BIMData is not assigned here.
                            BIMManager.AddOrGetMeta(rawData.Id, new RPCMeta(rawData));
                        }
                        stopWatch.Stop();
                        _metaGenerateTime.Value += stopWatch.Elapsed.TotalSeconds;
                    }
                }, Dispatcher.MainQueueTaskScheduler()),

                GetSQLTask<GridLine>().ContinueWith(t =>
                {
                    if (t.Result.Item1 > 0)
                    {
                        var stopWatch = new Stopwatch();
                        stopWatch.Start();
                        foreach (var rawGl in t.Result.Item2)
                        {
                            BIMManager.AddOrGetMeta(rawGl.Id, new GridLineMeta(rawGl), (glm =>
                            {
                                glm.BIMData = rawGl;
                            }));
                        }
                        stopWatch.Stop();
                        _metaGenerateTime.Value += stopWatch.Elapsed.TotalSeconds;

                        // Publishes whether any grid lines exist: NoGrid is false when at least
                        // one was fetched and true when none were.
                        ReactiveStruct.SetGlobalValue("UI", "NoGrid", false);
                    }
                    else
                    {
                        ReactiveStruct.SetGlobalValue("UI", "NoGrid", true);
                    }
                }, Dispatcher.MainQueueTaskScheduler())
            }).ContinueWith(x =>
            {
                // Runs on the default scheduler once every fetch continuation has finished.
                UnityEngine.Debug.Log("[Builder] Property get in " + _propetyGetTime.Value + "s generate meta in " + _metaGenerateTime.Value + "s");
            });
        }

        public void Dispose()
        {
            // Disposes only the transport.
            Transport?.Dispose();
        }
    }
}
