/*
 * Keeps per-camera render state for a grid of detail cells and drives the threaded pipeline that
 * culls cells and fills instance renderers. Per-cell flags sit in an unmanaged array indexed z *
 * width + x, alongside matching arrays of cell references and lazily created CpuStreams, and every
 * pass over them runs under _cellRenderDataLock. Start must run once first, since it creates the
 * syncer and RenderThreads. After that, each frame pairs PrepareNextFrame, which captures camera
 * state and wakes the threads, with Render, which waits for them and draws every instance renderer
 * the RendererFactory holds. The threads call back into OnCullCells and
 * OnCopyDetailLayersToRenderers, and grid rebuilds arrive through OnCellBuilt, which marks the
 * cell dirty for the next copy pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using BrisaFen.Memory;
using BrisaFen.Rendering.Nature.Profiling;
using BrisaFen.Threading;

namespace BrisaFen.Rendering.Nature
{
    public class DetailRenderer : IDisposable
    {
        /// <summary>
        /// Ids passed to each Lock taken on _cellRenderDataLock, one per call site, with NameLookup
        /// mapping each id to a readable method name.
        /// </summary>
        internal class LockIDs
        {
            public const int Refresh = 1;
            public const int CellBuilt = 2;
            public const int CreateRenderData = 3;
            public const int CullCells = 4;
            public const int CopyBuffers = 5;
            public const int RemoveBuffers = 6;
            public static readonly Dictionary<int, string> NameLookup = new Dictionary<int, string>
            {
                {Refresh, nameof(DetailRenderer)+".Refresh"},
                {CellBuilt, nameof(DetailRenderer)+".OnCellBuilt"},
                {CreateRenderData, nameof(DetailRenderer)+"."+nameof(CreateRenderData)},
                {CullCells, nameof(DetailRenderer)+"."+nameof(CullCells)},
                {CopyBuffers, nameof(DetailRenderer)+"."+nameof(CopyBuffers)},
                {RemoveBuffers, nameof(DetailRenderer)+"."+nameof(RemoveBuffers)},
            };
        }

        /// <summary>
        /// Per-cell state stored in _cellRenderData at the index CellIndex gives; OnCullCells sets
        /// Culled and LodChanged, and OnCopyDetailLayersToRenderers reads the flags to decide
        /// whether a cell's buffers are removed, kept or rebuilt, clearing Dirty and LodChanged
        /// only after a successful rebuild.
        /// </summary>
        internal struct CellRenderData
        {
            public bool Dirty;                // is this cell dirty (e.g. lod, detail density etc revised)
            public bool LodChanged;           // is this cell's lod group changed
            public bool Culled;               // is this cell culled?
            public bool Rendered;             // is this cell rendered?
            public Bounds WorldBounds;        // The world bounds of the cell
            public CellRenderData(bool culled, bool lodChanged, bool rendered, bool dirty, Bounds worldBounds)
            {
                Dirty = dirty;
                Culled = culled;
                LodChanged = lodChanged;
                Rendered = rendered;
                WorldBounds = worldBounds;
            }
        }

        /// <summary>
        /// Used two ways: CellLodChanged compares it with squared camera movement, so 64 means the
        /// camera moved at least 8 units since the layer's LOD was recorded, while
        /// ShouldChangeActiveLod and IsLodCulled add it as a linear distance margin.
        /// </summary>
        private const float _movementThreshold = 64; // movement threshold before re-evaluating the cell's detail layer's lod group
        public readonly Camera Camera;
        public readonly string CameraName;
        internal readonly int CameraId;
        /// <summary>
        /// When set, its position, culling matrix and culling mask drive culling and LOD checks,
        /// while Render still passes Camera to the renderers.
        /// </summary>
        public Camera ReferenceCamera { get; set; }
        /// <summary>
        /// Set to true by every copy pass and reset to false by PrepareNextFrame.
        /// </summary>
        public bool VisibleCellsChanged { get; private set; }

        public readonly RendererFactory RendererFactory;

        private readonly Grid _grid;
        private Vector3 _cameraPosition;
        private Vector3 _terrainPosition;
        private float _cullDistance;
        private readonly Plane[] _frustumPlanes = new Plane[6];
        private FrustumCuller _frustumCuller;
        private CpuCuller _cpuCuller;

        private bool _isDisposed;
        private readonly object _cellRenderDataLock = new object();
        /// <summary>
        /// Passed by ref to each Lock on _cellRenderDataLock together with a LockIDs value.
        /// </summary>
        private int _cellRenderDataLockOwner;
        private Cell[] _cellReferences;
        private UnmanagedArray<CellRenderData> _cellRenderData;
        private readonly List<IInstanceRenderer> _instanceRenderers = new List<IInstanceRenderer>();

        /// <summary>
        /// One CpuStream per cell at the same index as _cellRenderData; entries stay null until the
        /// cell is first copied in ReplaceDetailLayersInRenderers.
        /// </summary>
        private CpuStream[] _streams;
        private RenderThread[] _renderThreads;
        private RenderThreadSyncer _syncer;
        /// <summary>
        /// Incremented once per Render call and handed to each renderer through SetFrame.
        /// </summary>
        private uint _frameCounter;
        private CancellationTokenSource _cancellationTokenSource;
        private readonly Stopwatch _renderTimer = new Stopwatch();
        /// <summary>
        /// These counters are reset by PrepareNextFrame and copied into Diagnostics by Render.
        /// </summary>
        private int _culledCellInstances;
        private int _outOfRangeInstances;
        private int _builtCells;
        private long _memoryUsage;
        /// <summary>
        /// ThreadInfo for the calling thread, used when Render waits on the syncer for Task.Done.
        /// </summary>
        private RenderThread.ThreadInfo _mnainThread = new RenderThread.ThreadInfo();
        private bool _isStarted;
        /// <summary>
        /// When false, RenderThreads get no worker thread and PrepareNextFrame runs each of them
        /// inline.
        /// </summary>
        private readonly bool _enableThreads;

        public RenderDiagnostics Diagnostics { get; private set; }
        public int ThreadCount { get; private set; }
        internal UnmanagedArray<CellRenderData> Cells => _cellRenderData;
        internal Cell[] CellReferences => _cellReferences;

        public event EventHandler<DetailRenderer> Disposed;

        /// <summary>
        /// The builder subscription is made before the render data is built, so cells finished
        /// afterwards still reach OnCellBuilt; Start is still required before PrepareNextFrame or
        /// Render.
        /// </summary>
        public DetailRenderer(Camera camera, Grid grid, RenderSettings renderSettings, bool enableThreads)
        {
            _enableThreads = enableThreads;
            Camera = camera;
            CameraId = camera.GetInstanceID();
            CameraName = camera.name;
            _grid = grid;
            RendererFactory = new RendererFactory(renderSettings);
            _cancellationTokenSource = new CancellationTokenSource();
            _frustumCuller = new FrustumCuller();
            _cpuCuller = new CpuCuller(_frustumCuller);
            _grid.Builder.OnBuilt += OnCellBuilt;
            CreateRenderData();
        }

        /// <summary>
        /// Applies an oftset to the cell bounds that are used for culling and cpu-distance-rendering
        /// </summary>
        public void Move(Vector3 offset)
        {
            // Only the cached bounds shift; the cells keep their own WorldBounds, so a later
            // Refresh or OnCellBuilt replaces the offset bounds with the cell's. Example: center
            // (10,0,10) with offset (100,0,0) becomes (110,0,10), size unchanged.
            var count = _cellRenderData.Length;
            for(var i=0;i<count;i++)
            {
                var prevBounds = _cellRenderData[i].WorldBounds;
                _cellRenderData[i].WorldBounds = new Bounds(prevBounds.center + offset, prevBounds.size);
            }
        }

        /// <summary>
        /// Mark all cell's dirty. Next render will start by updating which detail buffers are rendered.
        /// Can be an expensive operation if there are hundreds (or thousands?) of cells, so this should be avoided to
        /// run every frame. This is useful when grid.Transform is changed with a large offset and debug visualizations need to be updated.
        /// </summary>
        public void Refresh()
        {
            using (new Lock(_cellRenderDataLock, ref _cellRenderDataLockOwner, LockIDs.Refresh, LockIDs.NameLookup))
            {
                ProfilerSampleScope.Begin("Refresh Render Data");
                // Dirty makes every visible cell rebuild on the next copy pass, and bounds are
                // re-read from the cells, discarding any offset applied by Move.
                for (var i = 0; i < _cellRenderData.Length; i++)
                {
                    _cellRenderData[i].Dirty = true;
                    _cellRenderData[i].WorldBounds = _cellReferences[i].WorldBounds;
                }
                ProfilerSampleScope.End();
            }
        }

        private void OnCellBuilt(Cell cell)
        {
            // Checked before the lock to skip work cheaply, then again inside, because Dispose may
            // have run while this call waited for the lock.
            if (_isDisposed || _grid.IsDisposed)
                return;
            using (new Lock(_cellRenderDataLock, ref _cellRenderDataLockOwner, LockIDs.CellBuilt, LockIDs.NameLookup))
            {
                if (_isDisposed)
                    return;
                // If the grid changed size, all arrays are rebuilt first so CellIndex stays within
                // range.
                if (_cellRenderData == null || _cellRenderData.Length != _grid.Cells.Length)
                    CreateRenderData();
                var cellIndex = CellIndex(cell);

                // Culled, LodChanged and Rendered are kept, so a rendered cell still gets its old
                // buffers replaced; only Dirty and the bounds change.
                var prevData = _cellRenderData[cellIndex];
                _cellRenderData[cellIndex] = new CellRenderData(
                    prevData.Culled,
                    prevData.LodChanged,
                    prevData.Rendered,
                    true,
                    cell.WorldBounds);
            }
        }

        private void CreateRenderData()
        {
            using (new Lock(_cellRenderDataLock, ref _cellRenderDataLockOwner, LockIDs.CreateRenderData, LockIDs.NameLookup))
            {
                // Arrays are reallocated only when the cell count changed; otherwise existing
                // flags and streams are kept.
                if (_cellRenderData == null || _cellRenderData.Length != _grid.Cells.Length)
                    _cellRenderData = new UnmanagedArray<CellRenderData>(_grid.Cells.Length, true);
                if (_cellReferences == null || _cellReferences.Length != _grid.Cells.Length)
                    _cellReferences = new Cell[_grid.Cells.Length];
                if (_streams == null || _streams.Length != _cellRenderData.Length)
                    _streams = new CpuStream[_cellRenderData.Length];

                // Filling z outer and x inner makes index equal z * width + x, the same formula
                // CellIndex uses; with width 4, cell x=1, z=2 lands at 9.
                var index = 0;
                for (var z = 0; z < _grid.Cells.GetLength(1); z++)
                {
                    for (var x = 0; x < _grid.Cells.GetLength(0); x++)
                    {
                        _cellReferences[index] = _grid.Cells[x, z];
                        // Previous flags are carried over and Dirty is set, so every cell is
                        // rebuilt by the next copy pass.
                        var prevData = _cellRenderData[index];
                        _cellRenderData[index] = new CellRenderData(
                            prevData.Culled,
                            prevData.LodChanged,
                            prevData.Rendered,
                            true,
                            _grid.Cells[x, z].WorldBounds);

                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// Each RenderThread is wired to this renderer's handlers before it starts, so no pass runs
        /// without them; a second call throws InvalidOperationException.
        /// </summary>
        public void Start(int threadCount)
        {
            if (_isStarted)
                throw new InvalidOperationException();
            _isStarted = true;
            ThreadCount = threadCount;
            _syncer = new RenderThreadSyncer(threadCount, 2, _cancellationTokenSource.Token);
            _renderThreads = new RenderThread[threadCount];
            for (var i = 0; i < threadCount; i++)
            {
                _renderThreads[i] = new RenderThread(_syncer, new RenderThread.ThreadInfo());
                _renderThreads[i].CalculateDiagnostics += OnCalculateDiagnostics;
                _renderThreads[i].CullCells += OnCullCells;
                _renderThreads[i].BeginBatch += OnBeginBatch;
                _renderThreads[i].CopyDetailLayersToRenderers += OnCopyDetailLayersToRenderers;
                _renderThreads[i].Finalize += OnFinalize;
                _renderThreads[i].Start(i, threadCount, _cancellationTokenSource.Token, _enableThreads);
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;
            // Set first so OnCellBuilt calls arriving during teardown return early.
            _isDisposed = true;
            if (_grid?.Builder != null)
                _grid.Builder.OnBuilt -= OnCellBuilt;
            // separate loop because it's possible a cancellation is not requested yet by the next loop start,
            // and it is possible streams need to release render data in the middle of this loop
            for (var i = 0; i < _streams.Length; i++)
                _streams[i]?.Dispose();
            
            // Renderers are disposed next, then the token is cancelled before Stop, so passes
            // already underway can leave their loops at the next token check.
            RendererFactory.GetRenderers(_instanceRenderers);
            foreach (var renderer in _instanceRenderers)
            {
                if (renderer == null)
                    continue;
                renderer.Dispose();
            }
            _cancellationTokenSource.Cancel();

            if (_renderThreads != null)
            {
                foreach (var thread in _renderThreads)
                {
                    thread.CalculateDiagnostics -= OnCalculateDiagnostics;
                    thread.CullCells -= OnCullCells;
                    thread.BeginBatch -= OnBeginBatch;
                    thread.CopyDetailLayersToRenderers -= OnCopyDetailLayersToRenderers;
                    thread.Finalize -= OnFinalize;
                    thread.Stop();
                }
            }

            // Freed under the lock so no cull or copy pass is iterating the unmanaged array while
            // it is released.
            using (new Lock(_cellRenderDataLock, ref _cellRenderDataLockOwner, LockIDs.CreateRenderData, LockIDs.NameLookup))
                _cellRenderData.Dispose();

            _renderThreads = null;
            _cellReferences = null;

            // Handler exceptions are logged instead of thrown, so Dispose still returns normally.
            try
            {
                Disposed?.Invoke(this, this);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// Begins rendering detail layers
        /// </summary>
        public bool Render(bool useCache)
        {
            // A ReferenceCamera supplies the frustum planes and layer mask, but renderers still
            // draw for Camera.
            var camera = ReferenceCamera != null ? ReferenceCamera : Camera;
            GeometryUtility.CalculateFrustumPlanes(camera.cullingMatrix, _frustumPlanes);
            _frameCounter++;

            var instanceCount = 0;
            var culledInstances = 0;
            var batches = 0;
            var cellsRenderedInstanced = 0;
            var renderersGpu = 0;
            var renderersCpu = 0;
            _renderTimer.Reset();
            _renderTimer.Start();
            // On timeout, drawing still goes ahead with what the renderers already hold, and
            // Render returns false.
            var timeOut = false;

            // wait for the data thread to update buffer data, on max 1 second
            if (!_syncer.Wait(_mnainThread, RenderThreadSyncer.Task.Done, 1000))
                timeOut = true;

            // schedule draw all instanced meshes
            RendererFactory.GetRenderers(_instanceRenderers);
            // Renderers with no materials, with a layer the camera masks out, or with any material
            // lacking instancing are skipped and left out of every count.
            foreach (var renderer in _instanceRenderers)
            {
                if (renderer == null || renderer.Source.Materials == null)
                    continue;
                if (LayerIsCulled(camera, renderer.Source.Layer))
                {
                    continue;
                }
                // dont allow mixture of instance-able and non-instance-able materials
                if (!InstancingEnabled(renderer.Source.Materials))
                {
                    continue;
                }
                renderer.SetFrame(_frameCounter);
                renderer.Render(Camera, _frustumPlanes, _cullDistance, useCache, out var inst, out var culled, out var batchCount);
                batches += batchCount;
                instanceCount += inst;
                culledInstances += culled;
                cellsRenderedInstanced++;
                // InstanceIndirectRenderer counts toward RenderersGpu, and every other renderer
                // type toward RenderersCpu.
                if (renderer is InstanceIndirectRenderer)
                    renderersGpu++;
                else
                    renderersCpu++;
            }

            _renderTimer.Stop();
            // FillTime is the slowest thread's last pass time, not a sum over threads.
            Diagnostics = new RenderDiagnostics
            {
                Batches = batches,
                Instances = instanceCount,
                Culled = culledInstances,
                CulledCells = _culledCellInstances,
                BuiltCells = _builtCells,
                OutOfRangeCells = _outOfRangeInstances,
                RenderersCpu = renderersCpu,
                RenderersGpu = renderersGpu,
                FillTime = MaxFillTime(_renderThreads),
                RenderTime = _renderTimer.Elapsed.TotalMilliseconds,
                Memory = _memoryUsage,
            };
            return !timeOut;
        }

        /// <summary>
        /// Start async calls to update scene data for next rendering
        /// </summary>
        public void PrepareNextFrame(RenderSettings settings)
        {
            // Camera position, cull distance and frustum planes are captured here on the calling
            // thread, so the worker passes read fixed values for the whole frame.
            _terrainPosition = _grid.Terrain.Position;
            _cullDistance = settings.DetailRenderingDistance;

            // get the reference position the rendering is at
            if (ReferenceCamera == null)
            {
                _cameraPosition = Camera.transform.position;
                GeometryUtility.CalculateFrustumPlanes(Camera.cullingMatrix, _frustumPlanes);
            }
            else
            {
                _cameraPosition = ReferenceCamera.transform.position;
                GeometryUtility.CalculateFrustumPlanes(ReferenceCamera.cullingMatrix, _frustumPlanes);
            }

            _frustumCuller.SetPlanes(_frustumPlanes);

            // Per-frame counters are cleared before the threads are released.
            _culledCellInstances = 0;
            _outOfRangeInstances = 0;
            _memoryUsage = 0;
            _builtCells = 0;
            VisibleCellsChanged = false;

            if (_enableThreads)
            {
                // DoNextLoop is set under the syncer lock before PulseAll, so a thread waking in
                // WaitSelf sees the flag.
                using (new Lock(_syncer.Lock))
                {
                    for (var i = 0; i < _renderThreads.Length; i++)
                        _renderThreads[i].DoNextLoop = true;
                }
                _syncer.PulseAll();
            }
            else
            {
                // Without threads, each RenderThread runs a full pass inline before this method
                // returns.
                for (var i = 0; i < _renderThreads.Length; i++)
                    _renderThreads[i].Render(false);
            }
        }

        protected void OnCalculateDiagnostics(RenderThread.ThreadInfo thread, RenderThreadSyncer syncer)
        {
        }

        /// <summary>
        /// Returns true when a copy pass is needed: a cell entering or leaving the culled state, a
        /// LOD change, or a visible cell still dirty. Example: with cull distance 80, a cell 100
        /// units away whose extents have length 30 is not distance-culled, because 100 is not above
        /// 110, so it goes on to the frustum test.
        /// </summary>
        protected bool OnCullCells(RenderThread.ThreadInfo thread, RenderThreadSyncer syncer)
        {
            var anyCulled = false;
            CellRenderData cellRenderData;
            using (new Lock(_cellRenderDataLock, ref _cellRenderDataLockOwner, LockIDs.CullCells, LockIDs.NameLookup))
            {
                var i = 0;
                while (i < _cellRenderData.Length)
                {
                    if (thread.CancellationToken.IsCancellationRequested)
                        break;

                    // A copy of the entry is read for the checks; writes go through the array
                    // index so they land in the unmanaged storage.
                    cellRenderData = _cellRenderData[i];
                    if (DistanceCull(cellRenderData.WorldBounds, _cameraPosition, _cullDistance))
                    {
                        if (!cellRenderData.Culled)
                        {
                            _cellRenderData[i].Culled = true;
                            anyCulled = true;
                        }
                    }
                    else if (FrustumCull(cellRenderData.WorldBounds, _cameraPosition, _frustumCuller))
                    {
                        if (!cellRenderData.Culled)
                        {
                            _cellRenderData[i].Culled = true;
                            anyCulled = true;
                        }
                    }
                    else
                    {
                        if (cellRenderData.Culled)
                        {
                            _cellRenderData[i].Culled = false;
                            anyCulled = true;
                        }

                        // LOD is checked only for visible cells; CellLodChanged also resets the
                        // layers' recorded camera position when it returns true.
                        var lodChanged = CellLodChanged(_cellReferences[i], _cameraPosition, _cullDistance);
                        if (lodChanged)
                        {
                            _cellRenderData[i].LodChanged = lodChanged;
                            anyCulled = true;
                        }

                        // Dirty is not cleared here; only a successful copy clears it, so a failed
                        // rebuild keeps requesting passes.
                        if (cellRenderData.Dirty)
                        {
                            anyCulled = true;
                        }
                    }
                    i++;
                }
            }
            
            return anyCulled;
        }

        protected void OnBeginBatch(RenderThread.ThreadInfo thread, RenderThreadSyncer syncer)
        {
        }

        protected void OnCopyDetailLayersToRenderers(RenderThread.ThreadInfo thread, RenderThreadSyncer syncer)
        {
            // Raised before the loop, even if the pass is cancelled partway.
            VisibleCellsChanged = true;
            using (new Lock(_cellRenderDataLock, ref _cellRenderDataLockOwner, LockIDs.CopyBuffers, LockIDs.NameLookup))
            {
                for (var i = 0; i < _cellRenderData.Length; i++)
                {
                    if (thread.CancellationToken.IsCancellationRequested)
                        break;

                    // A culled cell that was rendered loses its buffers; a visible cell is rebuilt
                    // unless it is rendered, has no LOD change and is not dirty.
                    ref var renderData = ref _cellRenderData[i];
                    if (renderData.Culled)
                    {
                        if (renderData.Rendered)
                            RemoveBuffersFromRenderers(thread, _cellReferences[i]);
                        _cellRenderData[i].Rendered = false;
                    }
                    else if ((!renderData.LodChanged && renderData.Rendered) && !renderData.Dirty)
                    {
                        // no need to recalculate, cell has not changed and the cached renderer is still valid
                    }
                    else
                    {
                        // Flags are cleared only when every layer copied, so a failed or cancelled
                        // cell is retried on the next pass.
                        if (ReplaceDetailLayersInRenderers(thread, _cellReferences[i]))
                        {
                            ref var renderData2 = ref _cellRenderData[i];
                            renderData2.Rendered = true;
                            renderData2.Dirty = false;
                            renderData2.LodChanged = false;
                        }
                    }
                }
            }
        }

        protected void OnFinalize(RenderThread.ThreadInfo thread, RenderThreadSyncer syncer)
        {
        }

        private void RemoveBuffersFromRenderers(RenderThread.ThreadInfo thread, Cell cell)
        {
            // A cell whose stream was never created has nothing to remove.
            using (new Lock(_cellRenderDataLock, ref _cellRenderDataLockOwner, LockIDs.RemoveBuffers, LockIDs.NameLookup))
            {
                var streamIndex = CellIndex(cell);
                _streams[streamIndex]?.RemoveBuffersFromRenderers();
            }
        }

        private bool ReplaceDetailLayersInRenderers(RenderThread.ThreadInfo thread, Cell cell)
        {
            var allOk = true;
            // Holds the cell's detail-layers lock so layers cannot be swapped mid-copy. The stream
            // is created on first use, its culler is cached for the current camera and terrain
            // positions, and the old buffers are removed before every layer is copied again.
            using (new Lock(cell.DetailLayersLock, ref cell.DetailLayersLockOwner, 9, Cell.LockIDs.NameLookup))
            {
                cell.ClearCachedDistances();
                var streamIndex = CellIndex(cell);
                var stream = _streams[streamIndex];
                if (stream == null)
                    _streams[streamIndex] = stream = new CpuStream(_grid, _cpuCuller, RendererFactory);
                stream.Culler.Cache(cell, _terrainPosition, _cameraPosition);
                RemoveBuffersFromRenderers(thread, cell);

                var length = cell.DetailLayers.Length;
                for (var i = 0; i < length; i++)
                {
                    // Returning false leaves the cell's flags set, so the next pass starts this
                    // cell over.
                    if (thread.CancellationToken.IsCancellationRequested)
                        return false;
                    
                    var layer = cell.DetailLayers[i];
                    if (layer == null || layer.IsDisposed)
                        continue;
                    
                    // this detail was replaced, switch to its replacement
                    if (layer.Replacement != null)
                    {
                        // The replacement is written back into the cell's array so later passes
                        // use it directly, and the old layer is disposed here.
                        var newDetail = layer.Replacement;
                        layer.Dispose();
                        cell.DetailLayers[i] = newDetail;
                        layer = newDetail;
                    }
                    
                    // Disposal and instance count are read under the layer's data lock; empty
                    // layers are skipped and get no LOD recorded.
                    using (new Lock(layer.DataLock, ref layer.DataLockOwner, 3, DetailLayer.LockIDs.NameLookup))
                    {
                        if (layer.IsDisposed)
                            continue;
                        if (layer.InstanceCount == 0)
                            continue;
                    }

                    try
                    {
                        if (!stream.CopyDetailLayerToRenderer(cell, layer, new CpuStream.RenderSettings()
                            {
                                CameraPosition = _cameraPosition, TerrainPosition = _terrainPosition, CullDistance = _cullDistance
                            },
                            out var minLod, out var maxLod))
                        {
                            allOk = false;
                        }
                        // The LOD range reported by the copy is stored with the current camera
                        // position, which CellLodChanged later measures movement against.
                        layer.SetActiveLOD(new DetailLayer.ActiveLod()
                        {
                            CameraID = this.CameraId,
                            MinLod = minLod,
                            MaxLod = maxLod,
                            LastCameraPosition = _cameraPosition,
                        });
                    }
                    catch (ThreadAbortException)
                    {
                        // ThreadAbortException is rethrown; any other exception is dropped and the
                        // loop moves on to the next layer.
                        throw;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return allOk;
        }

        /// <summary>
        /// Returns true at the first LOD-group layer that needs a rebuild and whose recorded camera
        /// position is at least 8 units away (squared 64); layers with no record for this camera
        /// are skipped. A rebuild is needed when the range is unknown (-1) and some LOD can still
        /// be visible, when it spans several LODs, or when ShouldChangeActiveLod says a single LOD
        /// left its band. Before returning true, every layer's recorded position is reset, so the
        /// cell does not trigger again until the camera moves on.
        /// </summary>
        private bool CellLodChanged(Cell cell, Vector3 cameraPosition, float maxCullDistance)
        {
            using (new Lock(cell.DetailLayersLock, ref cell.DetailLayersLockOwner, 10, Cell.LockIDs.NameLookup))
            {
                var sqrDistance = (cell.WorldBounds.center - cameraPosition).sqrMagnitude;
                var cellExtends = cell.WorldBoundsExtends;

                foreach (var layer in cell.DetailLayers)
                {
                    if (layer == null)
                        continue;
                    if (!layer.Detail.HasLodGroup)
                        continue;
                    var currentLod = layer.GetActiveLOD(CameraId);
                    if (currentLod.CameraID == -1)
                        continue;
                    // Computed at most once per layer, and only in the branch that reaches the
                    // movement check.
                    float? sqrMag = null;

                    // keep stable lods
                    if (currentLod.MinLod == -1 || currentLod.MaxLod == -1)
                    {
                        if (IsLodCulled(layer.Detail.Lods, sqrDistance, cellExtends))
                            continue;
                        sqrMag = sqrMag ?? (currentLod.LastCameraPosition - cameraPosition).sqrMagnitude;
                        if (sqrMag >= _movementThreshold)
                        {
                            layer.SetActiveLOD(new DetailLayer.ActiveLod()
                            {
                                CameraID = this.CameraId,
                                LastCameraPosition = cameraPosition,
                                MinLod = currentLod.MinLod,
                                MaxLod = currentLod.MaxLod,
                            });
                            RefreshAllDetailLayers(cell, cameraPosition);
                            return true;
                        }
                    }
                    // lod changes continuously, and history is invalid => cell needs refresh
                    else if (currentLod.MinLod != currentLod.MaxLod)
                    {
                        sqrMag = sqrMag ?? (currentLod.LastCameraPosition - cameraPosition).sqrMagnitude;
                        if (sqrMag >= _movementThreshold)
                        {
                            layer.SetActiveLOD(new DetailLayer.ActiveLod()
                            {
                                CameraID = this.CameraId,
                                LastCameraPosition = cameraPosition,
                                MinLod = currentLod.MinLod,
                                MaxLod = currentLod.MaxLod,
                            });
                            RefreshAllDetailLayers(cell, cameraPosition);
                            return true;
                        }
                    }
                    // lods are discrete, and we know current active lod
                    else if (ShouldChangeActiveLod(layer.Detail.Lods, currentLod.MinLod, sqrDistance, cellExtends,
                        maxCullDistance))
                    {
                        sqrMag = sqrMag ?? (currentLod.LastCameraPosition - cameraPosition).sqrMagnitude;
                        if (sqrMag >= _movementThreshold)
                        {
                            layer.SetActiveLOD(new DetailLayer.ActiveLod()
                            {
                                CameraID = this.CameraId,
                                MinLod = currentLod.MinLod,
                                MaxLod = currentLod.MaxLod,
                                LastCameraPosition = cameraPosition,
                            });
                            RefreshAllDetailLayers(cell, cameraPosition);
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Only LastCameraPosition changes; MinLod and MaxLod are kept, and layers without a record
        /// for this camera are left alone.
        /// </summary>
        private void RefreshAllDetailLayers(Cell cell, Vector3 cameraPosition)
        {
            foreach (var layer in cell.DetailLayers)
                if (layer != null)
                {
                    var activeLod = layer.GetActiveLOD(CameraId);
                    if (activeLod.CameraID > -1)
                    {
                        layer.SetActiveLOD(new DetailLayer.ActiveLod()
                        {
                            CameraID = CameraId,
                            LastCameraPosition = cameraPosition,
                            MinLod = activeLod.MinLod,
                            MaxLod = activeLod.MaxLod,
                        });
                    }
                }
        }

        /// <summary>
        /// True when the cell center lies outside the band where activeLod stays valid: above the
        /// previous LOD's cull distance plus margins, and below the current LOD's cull distance
        /// minus margins, both capped by maxCullDistance. Example: cull distances 100, 400 and 600,
        /// max 500, activeLod 1, extents 16 give a min of 180 and a max of 320, so a center 250
        /// away keeps its LOD and one 350 away changes it.
        /// </summary>
        private bool ShouldChangeActiveLod(TerrainDetailLod[] lodGroups, int activeLod, float sqrDistance, float cellExtends,
            float maxCullDistance)
        {
            var lodGroupCount = lodGroups.Length;
            if (lodGroupCount == 1)
                return false;
            // A single LOD group never changes, and an index above the group count always does.
            if (activeLod > lodGroupCount)
                return true;
            // min distance is the enabling distance, and it starts from the center of the cell,
            // so the cell extends and the movement threshold are added as a margin
            var minDistance = activeLod > 0
                ? Mathf.Min(lodGroups[activeLod - 1].GetProperty<LodCullDistance>().CullDistance, maxCullDistance) +
                  cellExtends + _movementThreshold
                : 0;
            
            // When activeLod equals the group count, the last LOD's cull distance bounds the band
            // from above.
            var maxDistance = activeLod < lodGroupCount
                ? Mathf.Min(lodGroups[activeLod].GetProperty<LodCullDistance>().CullDistance, maxCullDistance) - cellExtends - _movementThreshold
                : Mathf.Min(lodGroups[lodGroupCount - 1].GetProperty<LodCullDistance>().CullDistance, maxCullDistance) - cellExtends - _movementThreshold;
            // ensure maxDistance is never less than 0
            if (maxDistance < 0)
                maxDistance = 0;
            var minDistanceSqr = minDistance * minDistance;
            var maxDistanceSqr = maxDistance * maxDistance;
            return sqrDistance < minDistanceSqr || sqrDistance > maxDistanceSqr;
        }

        // check if any instance can be produced at the given distance (minimum threshold from center of cell)
        private bool IsLodCulled(TerrainDetailLod[] lodGroups, float sqrDistance, float cellSize)
        {
            // True when the cell center is farther than the last LOD's cull distance plus cellSize
            // and the 64 margin, so no LOD could produce instances; with cull distance 200 and
            // cellSize 16, that means beyond 280 units.
            var lastLod = lodGroups[lodGroups.Length - 1].GetProperty<LodCullDistance>();
            var maxRange = lastLod.CullDistance + cellSize + _movementThreshold;
            var cullRange = maxRange * maxRange;
            return sqrDistance > cullRange;
        }

        /// <summary>
        /// Compares the center distance with cullDistance plus the bounds' half-diagonal, so a cell
        /// is culled only when its bounding sphere lies wholly beyond the cull distance.
        /// </summary>
        private bool DistanceCull(Bounds worldBounds, Vector3 cameraPosition, float cullDistance)
        {
            return (cameraPosition - worldBounds.center).magnitude >
                   cullDistance + worldBounds.extents.magnitude;
        }

        /// <summary>
        /// Only x and z are tested against bounds widened by 1 unit, so a camera above or below a
        /// cell it stands over never culls that cell.
        /// </summary>
        private bool FrustumCull(Bounds worldBounds, Vector3 position, FrustumCuller frustumCuller)
        {
            // if we are inside or almost inside the box, dont bother checking the frustum test (which will be culled anyway)
            var terrainPosition = new Vector2(position.x, position.z);
            if (terrainPosition.x >= worldBounds.min.x - 1 &&
                terrainPosition.x <= worldBounds.max.x + 1 &&
                terrainPosition.y >= worldBounds.min.z - 1 &&
                terrainPosition.y <= worldBounds.max.z + 1)
            {
                return false;
            }

            return !frustumCuller.IsInFrustum(new FrustumCuller.Box
            {
                Center = worldBounds.center,
                Extends = worldBounds.extents,
            });
        }

        private bool LayerIsCulled(Camera camera, int layer)
        {
            // A mask of -1 has every bit set and shows all layers; otherwise layer 8, for example,
            // is visible only if bit 1 << 8 is set.
            if (camera.cullingMask != -1)
            {
                var layerMask = layer;
                if ((camera.cullingMask & (1 << layerMask)) == 0)
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// A null material counts as not instanced, while an empty array returns true.
        /// </summary>
        private bool InstancingEnabled(Material[] materials)
        {
            var allOk = true;
            foreach (var mat in materials)
            {
                if (mat == null || !mat.enableInstancing)
                {
                    allOk = false;
                    break;
                }
            }

            return allOk;
        }

        /// <summary>
        /// Returns the largest last-pass fill time across threads, or 0 for an empty array.
        /// </summary>
        private double MaxFillTime(RenderThread[] array)
        {
            long max = 0;
            for (var i = 0; i < array.Length; i++)
                if (array[i].ElapsedMilliseconds > max)
                    max = array[i].ElapsedMilliseconds;
            return max;
        }

        /// <summary>
        /// Row-major index matching the order CreateRenderData fills: z * width + x, where width is
        /// the grid's first dimension.
        /// </summary>
        private int CellIndex(Cell cell)
        {
            return cell.Z * _grid.Cells.GetLength(0) + cell.X;
        }

        /// <summary>
        /// Calls to this method and to EndProfilerSample are kept only when NORLENIA_DEV is
        /// defined, and both bodies are empty.
        /// </summary>
        [Conditional("NORLENIA_DEV")]
        private void BeginProfilerSample(string name)
        {
        }

        [Conditional("NORLENIA_DEV")]
        private void EndProfilerSample()
        {
        }
    }
}
