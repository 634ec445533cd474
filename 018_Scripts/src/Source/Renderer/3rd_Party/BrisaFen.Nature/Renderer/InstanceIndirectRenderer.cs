/*
 * Keeps per-layer and per-tile instance data in GPU compute buffers and draws it with indirect
 * instanced draws, once per submesh material. Add calls only queue work. FinalizeOnMainThread
 * drains that queue into pooled ComputeBuffers, then rebatches through a GpuBatcher when something
 * changed, or on a staggered frame after the camera has moved. Render runs that finalize step once
 * per call, copies the batcher's result counts into the indirect argument buffers and issues the
 * draws. The draws can be split into a colour pass and a shadow-only pass. One lock guards the
 * buffer tables and queue, and a second small lock guards the dirty flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using System.Reflection;
using System.Diagnostics;
using BrisaFen.Memory;
using BrisaFen.Threading;
using Debug = UnityEngine.Debug;
using BrisaFen.Rendering.Nature;
using UnityEngine.Rendering;

namespace BrisaFen.Rendering
{
    /// <summary>
    /// Each caller of Lock passes one of these ids, and NameLookup maps it to a "Class.Method"
    /// string for that lock site.
    /// </summary>
    public class InstanceIndirectRenderer : IInstanceRenderer
    {
        internal class LockIDs
        {
            public const int Dispose = 1;
            public const int DirtyCache = 2;
            public const int Add = 3;
            public const int Remove = 4;
            public const int RemoveDisposed = 5;
            public const int Render = 6;
            public const int Finalize = 7;
            public const int AddDeferred = 8;
            public const int Batch = 9;

            public static readonly Dictionary<int, string> NameLookup = new Dictionary<int, string>()
            {
                { InstanceIndirectRenderer.LockIDs.Dispose, nameof(InstanceIndirectRenderer) + "." + nameof(InstanceIndirectRenderer.Dispose) },
                { InstanceIndirectRenderer.LockIDs.DirtyCache, nameof(InstanceIndirectRenderer) + "." + "DirtyCache" },
                { InstanceIndirectRenderer.LockIDs.Add, nameof(InstanceIndirectRenderer) + "." + nameof(InstanceIndirectRenderer.Add) },
                { InstanceIndirectRenderer.LockIDs.Remove, nameof(InstanceIndirectRenderer) + "." + nameof(InstanceIndirectRenderer.Remove) },
                { InstanceIndirectRenderer.LockIDs.RemoveDisposed, nameof(InstanceIndirectRenderer) + "." + "RemoveDisposed" },
                { InstanceIndirectRenderer.LockIDs.Render, nameof(InstanceIndirectRenderer) + "." + nameof(InstanceIndirectRenderer.Render) },
                { InstanceIndirectRenderer.LockIDs.Finalize, nameof(InstanceIndirectRenderer) + "." + "Finalize" },
                { InstanceIndirectRenderer.LockIDs.AddDeferred, nameof(InstanceIndirectRenderer) + "." + "AddDeferred" },
                { InstanceIndirectRenderer.LockIDs.Batch, nameof(InstanceIndirectRenderer) + "." + nameof(InstanceIndirectRenderer.Batch) },
            };
        }

        /// <summary>
        /// Cached reflection handle for SystemInfo.maxComputeBufferInputsCompute, shared by all
        /// instances; SetBatchSize looks it up once and reads it through reflection.
        /// </summary>
        private static PropertyInfo _maxComputeBufferInputsCompute;

        public InstanceData Source { get; private set; }
        /// <summary>
        /// Nullable, so a renderer can exist with no cascade values at all.
        /// </summary>
        public readonly Vector4? DensityCascades;

        /// <summary>
        /// Queued request from Add. X and Z of -1 mean the whole DetailLayer; any other pair names
        /// one tile of it.
        /// </summary>
        private struct DeferredAdd
        {
            public DetailLayer DetailLayer;
            public int X, Z;
        }

        /// <summary>
        /// Five uints per submesh in the layout DrawMeshInstancedIndirect expects: index count,
        /// instance count, start index, base vertex, start instance. Slot 4 stays 0 from array
        /// initialisation.
        /// </summary>
        private uint[] _args = new uint[5];
        private ComputeBuffer _argBuffer;
        private ComputeBuffer _argBufferSplit;
        private ComputeBuffer _positionBuffer;
        private MaterialPropertyBlock _properties;
        private MaterialPropertyBlock _shadowProperties;
        private Bounds _bounds;
        private uint _frameCounter;
        /// <summary>
        /// Set from terrainDetailIndex, so renderers for different detail layers reach their
        /// every-6th-frame rebatch on different frames.
        /// </summary>
        private readonly uint _frameOffset;
        /// <summary>
        /// Passed by ref to Lock together with _lock.
        /// </summary>
        private int _lockOwner;

        private readonly object _lock = new object();
        private GpuBatcher<CompressedMatrix> _gpuBatcher;
        private int? _gpuBatchSize;
        /// <summary>
        /// Live GPU buffers keyed by the InstanceBuffer id they were created for. Batch feeds every
        /// entry to the batcher.
        /// </summary>
        private Dictionary<ulong, CachedComputeBuffer> _buffers = new Dictionary<ulong, CachedComputeBuffer>(64);
        private List<DeferredAdd> _deferredActions = new List<DeferredAdd>();
        /// <summary>
        /// Released buffers waiting for reuse, keyed by the id they were freed under. Alloc first
        /// looks for its own id, then takes any pooled buffer that is large enough.
        /// </summary>
        private Dictionary<ulong, ComputeBuffer> _computeBufferPool = new Dictionary<ulong, ComputeBuffer>(64);
        /// <summary>
        /// Maps DetailLayer.GetHashCode(x, z) to the buffer id added for that layer or tile, so a
        /// repeat add or a remove can find the earlier buffer.
        /// </summary>
        private Dictionary<int, ulong> _addedBuffers = new Dictionary<int, ulong>(64);
        /// <summary>
        /// Sum of CachedComputeBuffer.Count over _buffers. Add increases it and Remove(ulong)
        /// decreases it.
        /// </summary>
        private int _totalInstanceCount;
        // DEBUG
        private int _totalBuffersAllocated = 0;
        /// <summary>
        /// Compared with _totalBuffersAllocated in the Dispose assertion. Both count only buffers
        /// created and disposed through Alloc and the pools, not the argument buffers.
        /// </summary>
        private int _totalBuffersReleased = 0;

        private bool _isDisposed;
        private bool _isFinalizedOnMainThread;
        /// <summary>
        /// Guarded by _buffersAreDirtyLock rather than _lock, so SetDirty can flag a rebatch
        /// without taking the main lock.
        /// </summary>
        private bool _buffersAreDirty;
        private bool _isInitialized;
        private bool _hasFence;
        private object _fence;

        private readonly object _buffersAreDirtyLock = new object();

        private Vector3 _cachedCameraPosition = Vector3.zero;

        public event EventHandler<IInstanceRenderer> Disposed;
        public event EventHandler<InstanceBuffer> Finalize;

        /// <summary>
        /// A source that is not IsValid is rejected here. Render rejects it the same way if Refresh
        /// later supplies one.
        /// </summary>
        public InstanceIndirectRenderer(int terrainDetailIndex, InstanceData source, RenderSettings renderSettings)
        {
            if (!source.IsValid)
                throw new InvalidOperationException();

            Source = source;
            RenderSettings = renderSettings ?? throw new ArgumentNullException(nameof(renderSettings));
            _frameOffset = (uint)terrainDetailIndex;
        }

        /// <summary>
        /// Render settings that were used to create this renderer.
        /// </summary>
        public RenderSettings RenderSettings { get; }

        /// <summary>
        /// Change instance properties without cost.
        /// </summary>
        public void Refresh(InstanceData instanceData)
        {
            // Only swaps the reference. Existing GPU buffers, argument buffers and batches are
            // left as they are.
            Source = instanceData;
        }

        public void SetDirty()
        {
            SetBuffersDirty();
        }

        public void Dispose()
        {
            // Only the first call does any work. The _isDisposed check runs under the lock, so two
            // concurrent calls cannot both release the buffers.
            using (new Lock(_lock, ref _lockOwner, LockIDs.Dispose, LockIDs.NameLookup))
            {
                if (_isDisposed)
                    return;

                _isDisposed = true;

                int stragglers = 0;

                // A cached entry can hold a null Buffer. Those entries are counted as stragglers
                // for the assertion message instead of being disposed.
                foreach (var kvp in _buffers)
                {
                    if (kvp.Value.Buffer is not null)
                    {
                        _totalBuffersReleased++;
                        kvp.Value.Buffer.Dispose();
                    }
                    else
                    {
                        stragglers++;
                    }
                }

                // Pooled buffers are no longer in _buffers, so they are disposed separately here.
                foreach (var kvp in _computeBufferPool)
                {
                    _totalBuffersReleased++;
                    kvp.Value.Dispose();
                }

                if (_positionBuffer is not null)
                    _positionBuffer.Release();

                if (_argBuffer is not null)
                    _argBuffer.Release();

                if (_argBufferSplit is not null)
                    _argBufferSplit.Release();

                // Only checks the Alloc counters. It runs only where the Debug.Assert call is
                // compiled.
                Debug.Assert(_totalBuffersAllocated == _totalBuffersReleased, $"Did not release all Compute Buffers. Allocated {_totalBuffersAllocated} buffers but released only {_totalBuffersReleased}. ({stragglers} pending buffers)");

                _deferredActions.Clear();
                _buffers.Clear();
                _computeBufferPool.Clear();
                _gpuBatcher?.Dispose();
            }

            // Raised after the lock is released, so handlers run without holding _lock. An
            // exception from a handler is logged and not rethrown.
            try
            {
                Disposed?.Invoke(this, this);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void SetFrame(uint frame)
        {
            _frameCounter = frame;
        }

        /// <summary>
        /// Skips the finalize if it already ran since the last Render, or if there is no camera, or
        /// after Dispose. Render resets the flag, so each frame finalizes at most once.
        /// </summary>
        public void DispatchComputeShaders(Camera camera)
        {
            if (_isFinalizedOnMainThread)
                return;

            if (camera == null)
                return;

            if (_isDisposed)
                return;

            FinalizeOnMainThread(camera);
        }

        public void Add(DetailLayer detailLayer)
        {
            // The -1, -1 pair marks a whole-layer add, as opposed to a single tile.
            Add(detailLayer, -1, -1);
        }

        /// <summary>
        /// Does no GPU work. The request is queued and turned into a buffer during the next
        /// FinalizeOnMainThread, under the layer's data lock. Disposed or empty layers are not
        /// queued.
        /// </summary>
        public void Add(DetailLayer detailLayer, int x, int z)
        {
            if (detailLayer.IsDisposed)
                return;

            int instanceCount = detailLayer.InstanceCount;

            if (instanceCount == 0)
                return;

            using (new Lock(_lock, ref _lockOwner, LockIDs.AddDeferred, LockIDs.NameLookup))
            {
                _deferredActions.Add(new DeferredAdd()
                {
                    DetailLayer = detailLayer,
                    X = x,
                    Z = z
                });
            }
        }

        public void Remove(DetailLayer detailLayer, int x, int z)
        {
            using (new Lock(_lock, ref _lockOwner, LockIDs.Remove, LockIDs.NameLookup))
            {
                // Walks backwards so RemoveAt does not skip the entry that slides into the removed
                // index. This drops every queued match, including duplicates.
                for (int i = _deferredActions.Count - 1; i > -1; i--)
                    if (_deferredActions[i].DetailLayer == detailLayer && _deferredActions[i].X == x && _deferredActions[i].Z == z)
                        _deferredActions.RemoveAt(i);

                int hashCode = detailLayer.GetHashCode(x, z);
                ulong bufferId;

                // Nothing happens here if no buffer was registered for this layer/tile hash. A
                // request that was still queued has already been removed above.
                if (_addedBuffers.TryGetValue(hashCode, out bufferId))
                {
                    Remove(bufferId);
                    _addedBuffers.Remove(hashCode);
                    SetBuffersDirty();
                }
            }
        }

        public void Remove(DetailLayer detailLayer)
        {
            Remove(detailLayer, -1, -1);
        }

        /// <summary>
        /// Moves the buffer back into the pool under its own id instead of disposing it, subtracts
        /// its instance count, and marks the batches dirty. Unknown ids are ignored.
        /// </summary>
        private void Remove(ulong bufferId)
        {
            if (_buffers.TryGetValue(bufferId, out CachedComputeBuffer offset))
            {
                _totalInstanceCount -= offset.Count;

                if (offset.Buffer != null)
                    Free(offset.Buffer, bufferId);

                _buffers.Remove(bufferId);
                SetBuffersDirty();
            }
        }

        /// <summary>
        /// Batch, copy to buffers and draw.
        /// </summary>
        public void Render(Camera camera, UnityEngine.Plane[] planes, float cullDistance, bool useCache, out int instancesRendered, out int instancesCulled, out int batchesRendered)
        {
            // Holds _lock for the whole draw. The nested DispatchComputeShaders call then takes
            // the same _lock again, through FinalizeOnMainThread and Batch.
            using (new Lock(_lock, ref _lockOwner, LockIDs.Render, LockIDs.NameLookup))
            {
                batchesRendered = 0;
                instancesRendered = 0;
                instancesCulled = 0;

                if (_isDisposed)
                    return;

                if (camera == null)
                    throw new ArgumentNullException();

                if (!Source.IsValid)
                    throw new InvalidOperationException();

                if (Source.Mesh == null)
                    return;

                // Fills the argument buffers on the first call only, after the Mesh null check has
                // passed.
                Initialize();

                DispatchComputeShaders(camera);

                // Re-arms FinalizeOnMainThread for the next Render or DispatchComputeShaders call.
                _isFinalizedOnMainThread = false;

                if (!(_totalInstanceCount > 0))
                    return;

                int batchesCount = _gpuBatcher.Count;

                if (!(batchesCount > 0))
                    return;

                // Set a large volume within which the mesh should render. This is used by unity when frustum culling due to being a IndirectMesh.
                _bounds = new Bounds(camera.transform.position, Vector3.one * 250f);

                // With split enabled, the main pass draws with shadows off, and a second pass
                // draws ResultSplit as ShadowsOnly using the shadow property block.
                bool shouldSplit = IsSplitEnabled();

                MaterialPropertyBlock properties = GetPropertyBlock();
                MaterialPropertyBlock sp = GetShadowPropertyBlock();

                ComputeBuffer argBuffer = GetArgBuffer();
                ComputeBuffer argBufferSplit = GetArgBufferSplit();

                int subMeshCount = Source.Mesh.subMeshCount;

                properties.SetVector("_CompressionRange", RenderSettings.CompressionRange);
                properties.SetVector("_CompressionBase", RenderSettings.CompressionBase);

                if (shouldSplit)
                {
                    sp.SetVector("_CompressionRange", RenderSettings.CompressionRange);
                    sp.SetVector("_CompressionBase", RenderSettings.CompressionBase);
                }

                properties.SetFloat("_EnableLightLayers", 0f);
                sp.SetFloat("_EnableLightLayers", 0f);

                if (_hasFence)
                {
                    _hasFence = false;
                }

                // The shader reads the batched instances from _gpuBatcher.Result through this
                // named buffer.
                properties.SetBuffer("_NatureRendererBuffer", _gpuBatcher.Result);

                // Byte offset 4 in each 20-byte argument record is the instance-count slot. For
                // submesh 2 the count is written at 2 * 20 + 4 = 44. The GPU fills that slot, so
                // the CPU never needs to read back how many instances survived.
                for (int i = 0; i < subMeshCount; i++)
                    ComputeBuffer.CopyCount(_gpuBatcher.Result, argBuffer, i * argBuffer.stride + 4);

                if (shouldSplit)
                {
                    sp.SetBuffer("_NatureRendererBuffer", _gpuBatcher.ResultSplit);

                    for (int i = 0; i < subMeshCount; i++)
                        ComputeBuffer.CopyCount(_gpuBatcher.ResultSplit, argBufferSplit, i * argBufferSplit.stride + 4);
                }

                // Double buffering is applied only when the batcher enables it, and never for
                // Scene view cameras.
                if (_gpuBatcher.UseDoubleBuffer && !(camera.cameraType == CameraType.SceneView))
                {
                    _gpuBatcher.SetDoubleBuffer(argBuffer, Source.Mesh.subMeshCount);

                    if (shouldSplit)
                        _gpuBatcher.SetDoubleBuffer(argBufferSplit, Source.Mesh.subMeshCount);
                }

                // Stops at the smaller of the material count and the submesh count. Null materials
                // and materials without GPU instancing are skipped and are not counted in
                // batchesRendered.
                for (int i = 0; i < Mathf.Min(Source.Materials.Length, subMeshCount); i++)
                {
                    if (Source.Materials[i] == null)
                        continue;

                    if (!Source.Materials[i].enableInstancing)
                        continue;

                    batchesRendered++;
                    // Adds the batcher's Count once for each drawn material, so with two drawable
                    // materials the reported figure is twice batchesCount.
                    instancesRendered += batchesCount;

                    if (MaterialSupportsFade(Source.Materials[i]))
                        CalculateAndApplyFade(Source.Materials[i], properties, shouldSplit ? sp : null, cullDistance);

                    // Only set while the floating origin is not at zero. A material without
                    // _ColorVariationSpread, or with it at 0, uses 1, which also keeps the 256 /
                    // colorVariation division defined.
                    if (NatureRenderer.FloatingOriginX != 0 || NatureRenderer.FloatingOriginZ != 0)
                    {
                        double colorVariation = Source.Materials[i].HasProperty("_ColorVariationSpread") ? Source.Materials[i].GetFloat("_ColorVariationSpread") : 1;
                        if (colorVariation == 0) colorVariation = 1;

                        properties.SetVector("_FloatingOriginOffset_Color", new Vector4(
                            Wrap(NatureRenderer.FloatingOriginX, 256 / colorVariation),
                            Wrap(NatureRenderer.FloatingOriginZ, 256 / colorVariation),
                            0, 0));
                    }

                    Render(properties, argBuffer, i, Source.Materials[i], camera, _gpuBatcher.Result, shouldSplit ? ShadowCastingMode.Off : Source.ShadowCasting);

                    if (shouldSplit)
                        Render(sp, argBufferSplit, i, Source.Materials[i], camera, _gpuBatcher.ResultSplit, ShadowCastingMode.ShadowsOnly);
                }
            }
        }

        /// <summary>
        /// Copy args to argbuffer etc
        /// </summary>
        private void Initialize()
        {
            if (_isInitialized)
                return;

            _isInitialized = true;

            SetArgBufferData(GetArgBuffer(), GetArgBufferSplit());
        }

        /// <summary>
        /// Graphics.DrawMeshInstancedIndirect.
        /// </summary>
        private void Render(MaterialPropertyBlock propertyBlock, ComputeBuffer argBuffer, int subMeshIndex, Material material, Camera camera, ComputeBuffer instancesBuffer, ShadowCastingMode shadowCastingMode)
        {
            // Reads its argument record from byte offset subMeshIndex * stride. Light probes are
            // always off, and the draw is limited to the given camera and Source.Layer.
            Graphics.DrawMeshInstancedIndirect(Source.Mesh, subMeshIndex, material, _bounds, argBuffer, subMeshIndex * argBuffer.stride, propertyBlock, shadowCastingMode, Source.ReceiveShadow, Source.Layer, camera, UnityEngine.Rendering.LightProbeUsage.Off);
        }

        /// <summary>
        /// Returns ARGBuffer. ARGBuffer is the Args data passed to the GPU which is copied from <see cref="_args"/>.
        /// </summary>
        private ComputeBuffer GetArgBuffer()
        {
            // Created lazily with one 20-byte IndirectArguments record per submesh of the mesh
            // current at that moment.
            if (_argBuffer == null)
                _argBuffer = new ComputeBuffer(Source.Mesh.subMeshCount, _args.Length * 4, ComputeBufferType.IndirectArguments);
            return _argBuffer;
        }

        private ComputeBuffer GetArgBufferSplit()
        {
            if (_argBufferSplit == null)
                _argBufferSplit = new ComputeBuffer(Source.Mesh.subMeshCount, _args.Length * 4, ComputeBufferType.IndirectArguments);
            return _argBufferSplit;
        }

        /// <summary>
        /// Writes the static fields of every submesh's record into both argument buffers. The
        /// instance count starts at 0 and is overwritten each Render by CopyCount. The SetData
        /// destination offset counts in uints, so submesh i begins at element i * 5.
        /// </summary>
        private void SetArgBufferData(ComputeBuffer argBuffer, ComputeBuffer argBufferSplit)
        {
            for (int i = 0; i < Source.Mesh.subMeshCount; i++)
            {
                _args[0] = Source.Mesh.GetIndexCount(i);
                _args[1] = 0;
                _args[2] = Source.Mesh.GetIndexStart(i);
                _args[3] = Source.Mesh.GetBaseVertex(i);
                argBuffer.SetData(_args, 0, i * 5, _args.Length);
                argBufferSplit.SetData(_args, 0, i * 5, _args.Length);
            }
        }

        private MaterialPropertyBlock GetPropertyBlock()
        {
            if (_properties == null)
                _properties = new MaterialPropertyBlock();
            return _properties;
        }

        private MaterialPropertyBlock GetShadowPropertyBlock()
        {
            if (_shadowProperties == null)
                _shadowProperties = new MaterialPropertyBlock();
            return _shadowProperties;
        }

        /// <summary>
        /// isNew is false only when the buffer comes back under its own id, because only then is
        /// its content already that instance data. A buffer taken from another id, or a new one,
        /// comes back with isNew true, so the caller uploads into it.
        /// </summary>
        private ComputeBuffer Alloc(int bufferSize, ulong id, out bool isNew)
        {
            isNew = false;

            if (_computeBufferPool.TryGetValue(id, out ComputeBuffer result))
            {
                // Found the pooled buffer for the given detail layer, return it directly.
                _computeBufferPool.Remove(id);
                return result;
            }
            else
            {
                // Didn't find a pool for the given layer, try using any pool instead.
                isNew = true;

                foreach (var kvp in _computeBufferPool)
                {
                    // Takes the first pooled buffer with count >= bufferSize. It may be larger
                    // than needed, which is why CachedComputeBuffer keeps its own Count.
                    if (kvp.Value.count >= bufferSize)
                    {
                        _computeBufferPool.Remove(kvp.Key);
                        return kvp.Value;
                    }
                }

                // Didn't find anything that fits, allocate memory.
                _totalBuffersAllocated++;
                // One 16-byte element per instance, matching the CompressedMatrix data uploaded in
                // Add.
                result = new ComputeBuffer(bufferSize, 16);
                return result;
            }
        }

        /// <summary>
        /// Indexer assignment, so freeing a second buffer under the same id replaces the earlier
        /// pool entry in the dictionary.
        /// </summary>
        private void Free(ComputeBuffer buffer, ulong id)
        {
            _computeBufferPool[id] = buffer;
        }

        /// <summary>
        /// Because of Conditional, calls to these two methods are dropped at compile time unless
        /// NORLENIA_DEV is defined.
        /// </summary>
        [Conditional("NORLENIA_DEV")]
        private void BeginProfilerSample(string name)
        {
        }

        [Conditional("NORLENIA_DEV")]
        private void EndProfilerSample()
        {
        }

        private void FinalizeOnMainThread(Camera camera)
        {
            if (_isFinalizedOnMainThread) return;
            if (camera == null) return;
            using (new Lock(_lock, ref _lockOwner, LockIDs.Finalize, LockIDs.NameLookup))
            {
                // Queued adds are applied first, so a rebatch in this same call already includes
                // them.
                InvokeDeferredActions();

                bool dirty = false;
                // Reads and clears the dirty flag in one locked step, so a SetDirty arriving
                // afterwards stays set for the next finalize.
                lock (_buffersAreDirtyLock)
                {
                    dirty = _buffersAreDirty;
                    _buffersAreDirty = false;
                }

                // Rebatches when the flag was dirty, or when (frame + offset) % 6 == 0 and the
                // camera moved at least one unit since the last rebatch. With offset 2, frames 4,
                // 10, 16 qualify.
                if (dirty || ((_frameCounter + _frameOffset) % 6 == 0 && Vector3.Distance(_cachedCameraPosition, camera.transform.position) >= 1f))
                {
                    _cachedCameraPosition = camera.transform.position;
                    Batch(camera);
                }
            }

            // Set even when no rebatch happened, so later calls in the same frame return early
            // until Render resets it.
            _isFinalizedOnMainThread = true;

            try
            {
                Finalize?.Invoke(this, default);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Each item takes its layer's data lock before _lock is taken again. Items whose layer or
        /// tile turns out disposed or empty are dropped when the queue is cleared.
        /// </summary>
        private void InvokeDeferredActions()
        {
            for (int i = 0; i < _deferredActions.Count; i++)
                Add(_deferredActions[i]);
            _deferredActions.Clear();
        }

        private void Add(DeferredAdd add)
        {
            // Takes the layer's own data lock first, so its instance arrays and tiles are read
            // consistently. The 5 is an id looked up in DetailLayer.LockIDs.NameLookup.
            using (new Lock(add.DetailLayer.DataLock, ref add.DetailLayer.DataLockOwner, 5, DetailLayer.LockIDs.NameLookup))
            {
                if (add.DetailLayer.IsDisposed)
                    return;

                InstanceBuffer chunk;
                // Each queued add gets a fresh id, so the buffer tables see it as a new entry even
                // for a layer/tile that was added before.
                ulong bufferId = InstanceBuffer.NewId();

                if (add.X == -1 && add.Z == -1)
                {
                    // DetailLayer instance, unsplit
                    chunk = new InstanceBuffer(bufferId, add.DetailLayer.Instances, add.DetailLayer.Colors, 0, add.DetailLayer.InstanceCount);
                }
                else
                {
                    // DetailLayer> Tile instance, unsplit, unmanaged instance data
                    ref Tile tile = ref add.DetailLayer[add.X, add.Z];

                    if (tile.InstanceCount == 0)
                        return;

                    // A tile whose compressed array holds fewer entries than InstanceCount is
                    // skipped, so the upload below never reads past the array.
                    if (tile.InstancesCompressed.Length < tile.InstanceCount)
                    {
                        return;
                    }

                    chunk = new InstanceBuffer(bufferId, new MatrixList(tile.InstancesCompressed), tile.Colors, 0, tile.InstanceCount);
                }

                // _lock is taken only around the table changes, while the layer lock is still
                // held.
                using (new Lock(_lock, ref _lockOwner, LockIDs.Add, LockIDs.NameLookup))
                {
                    Add(add, chunk);
                }
            }
        }

        private void Add(DeferredAdd add, InstanceBuffer buffer)
        {
            _totalInstanceCount += buffer.Count;

            CachedComputeBuffer cachedComputeBuffer;

            bool isNew;

            // Allocates or reuses a buffer for buffer.Count instances. Data is uploaded only when
            // isNew is true; otherwise the buffer already holds this id's data.
            cachedComputeBuffer = new CachedComputeBuffer(Alloc(buffer.Count, buffer.Id, out isNew), buffer.Count);

            if (isNew)
            {
                cachedComputeBuffer.Buffer.SetData((NativeArray<CompressedMatrix>)buffer.Instances, buffer.Offset, 0, buffer.Count);
            }

            _buffers[buffer.Id] = cachedComputeBuffer;

            // Remove buffer already attached to this area, this is to prevent buffer leak on overlapping same tile add requests.
            {
                int hashCode = add.DetailLayer.GetHashCode(add.X, add.Z);

                // Runs after the new buffer is stored under its own id, so only the previous entry
                // for this layer/tile hash is pooled.
                if (_addedBuffers.TryGetValue(hashCode, out ulong id))
                {
                    Remove(id);
                    _addedBuffers.Remove(hashCode);
                }
            }

            // Register in added buffers
            _addedBuffers.Add(add.DetailLayer.GetHashCode(add.X, add.Z), buffer.Id);

            SetBuffersDirty();
        }

        private void Batch(Camera camera)
        {
            using (new Lock(_lock, ref _lockOwner, LockIDs.Batch, LockIDs.NameLookup))
            {
                BeginProfilerSample("InstanceIndirectRenderer.Batch");

                // The batcher is created on first use and kept until Dispose.
                if (_gpuBatcher == null)
                    _gpuBatcher = new GpuBatcher<CompressedMatrix>(16);

                if (_gpuBatchSize == null)
                    SetBatchSize();

                // The shadow distance is passed only when split shadows apply. The far cull
                // distance is capped by the detail rendering distance, for example min(200, 150) =
                // 150.
                _gpuBatcher.BeginBatch(_gpuBatchSize.Value, _totalInstanceCount, camera, RenderSettings, IsSplitEnabled() ? GetShadowDistance() : null, new Vector2(Source.CullDistance.x, Mathf.Min(Source.CullDistance.y, RenderSettings.DetailRenderingDistance)));

                foreach (KeyValuePair<ulong, CachedComputeBuffer> kvp in _buffers)
                    _gpuBatcher.AddInstances(kvp.Value.Buffer, kvp.Value.Count);

                _fence = _gpuBatcher.EndBatch();
                // The fence counts as present only when at least one buffer was batched.
                _hasFence = _buffers.Count > 0;

                EndProfilerSample();
            }
        }

        private bool MaterialSupportsFade(Material material)
        {
            return material.HasProperty("_ScaleFade");
        }

        private bool CanControlFade(Material material)
        {
            // Fade is controlled here unless the material has _NatureRendererDistanceControl set
            // to something other than 1. A material without that property counts as controllable.
            return !material.HasProperty("_NatureRendererDistanceControl") || material.GetFloat("_NatureRendererDistanceControl") == 1;
        }

        /// <summary>
        /// Fade vectors are (start, length). The shadow fade starts at 80% of the shadow distance
        /// and spans 20%, and is then clamped to lie inside the colour fade. With fade (30, 15) and
        /// shadow distance 50: (40, 10) becomes (30, 20) after the start shift, then (30, 15)
        /// because 30 + 20 &gt; 45.
        /// </summary>
        private void CalculateAndApplyFade(Material material, MaterialPropertyBlock propertyBlock, MaterialPropertyBlock shadowPropertyBlock, float cullDistance)
        {
            Vector2 fade = material.GetVector("_ScaleFade");

            if (CanControlFade(material))
            {
                fade = CalculateFade(fade, cullDistance);
                propertyBlock.SetVector("_ScaleFade", fade);
            }

            if (shadowPropertyBlock != null)
            {
                Vector2 shadowFade = new Vector2(GetShadowDistance() * 0.8f, GetShadowDistance() * 0.2f);

                if (fade.x < shadowFade.x)
                {
                    float distributeRemaining = shadowFade.x - fade.x;
                    shadowFade.x -= distributeRemaining;
                    shadowFade.y += distributeRemaining;
                }

                if (fade.x + fade.y < shadowFade.x + shadowFade.y)
                    shadowFade.y = (fade.x + fade.y) - shadowFade.x;

                shadowPropertyBlock.SetVector("_ScaleFade", shadowFade);
            }
        }

        /// <summary>
        /// The fade ends at the nearer of cullDistance and Source.FarCullDistance. With start 40
        /// and limit 80 the result is (40, 40). If the limit is at or below the start, the start
        /// moves to the limit and the length becomes 0.01.
        /// </summary>
        private Vector2 CalculateFade(Vector2 currentFade, float cullDistance)
        {
            float maxRange = Mathf.Min(cullDistance, Source.FarCullDistance);

            if (maxRange <= currentFade.x)
            {
                currentFade.x = maxRange;
                currentFade.y = 0.01f;
            }
            else
            {
                currentFade.y = maxRange - currentFade.x;
            }

            return currentFade;
        }

        private float GetShadowDistance()
        {
            return RenderSettings.ShadowDistance;
        }

        private bool IsSplitEnabled()
        {
            // Split is used only if enabled in the settings and the source casts shadows along
            // with its colour pass. Sources with shadows off, or shadows only, are drawn in one
            // pass.
            return RenderSettings.SplitShadows && Source.ShadowCasting != ShadowCastingMode.Off && Source.ShadowCasting != ShadowCastingMode.ShadowsOnly;
        }

        /// <summary>
        /// Batch size defaults to 32. On the listed device types it is derived from the
        /// compute-buffer input limit. For 31 inputs: not a power of two, so NextPowerOfTwo(31) / 2
        /// = 16, capped to 14, minus 2 gives 12. For 8 inputs the result is 6, and the floor is 2.
        /// </summary>
        private void SetBatchSize()
        {
            _gpuBatchSize = 32;

            if
            (
                SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGLCore ||
                SystemInfo.graphicsDeviceType == GraphicsDeviceType.Metal ||
                SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGLES2 ||
                SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGLES3 ||
                SystemInfo.graphicsDeviceType == GraphicsDeviceType.Vulkan ||
                SystemInfo.graphicsDeviceType == GraphicsDeviceType.Switch ||
                SystemInfo.graphicsDeviceType == GraphicsDeviceType.PlayStation4 ||
                SystemInfo.graphicsDeviceType == GraphicsDeviceType.PlayStation5 ||
                SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null
            )
            {
                if (_maxComputeBufferInputsCompute == null)
                    _maxComputeBufferInputsCompute = typeof(SystemInfo).GetProperty("maxComputeBufferInputsCompute", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

                // When the property is not found through reflection, the listed device types fall
                // back to a batch size of 2.
                if (_maxComputeBufferInputsCompute != null)
                {
                    int bufferInputs = (int)_maxComputeBufferInputsCompute.GetValue(null);

                    // is bufferInputs not a power of two?
                    bufferInputs = Mathf.IsPowerOfTwo(bufferInputs) ? bufferInputs : Mathf.NextPowerOfTwo(bufferInputs) / 2;
                    bufferInputs = bufferInputs > 14 ? 14 : bufferInputs;
                    bufferInputs -= 2;
                    _gpuBatchSize = Mathf.Max(2, bufferInputs);
                }
                else
                {
                    _gpuBatchSize = 2;
                }
            }
        }

        /// <summary>
        /// Pairs a GPU buffer with the number of valid instances in it, since a reused pooled
        /// buffer can be longer than the data.
        /// </summary>
        private struct CachedComputeBuffer
        {
            public readonly ComputeBuffer Buffer;
            public readonly int Count;

            public CachedComputeBuffer(ComputeBuffer buffer, int count)
            {
                Buffer = buffer;
                Count = count;
            }
        }

        /// <summary>
        /// Only sets the flag. The rebatch itself happens in the next FinalizeOnMainThread.
        /// </summary>
        private void SetBuffersDirty()
        {
            lock (_buffersAreDirtyLock)
            {
                _buffersAreDirty = true;
            }
        }

        /// <summary>
        /// Subtracts range while value is above range, then adds range while it is below. For 300
        /// with range 256 that gives 44 and then 300 again.
        /// </summary>
        private float Wrap(double value, double range)
        {
            while (value > range)
                value -= range;
            while (value < range)
                value += range;
            return (float)value;
        }
    }
}
