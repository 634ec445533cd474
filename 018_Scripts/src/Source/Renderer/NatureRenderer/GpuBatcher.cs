/*
 * Feeds batches of GPU instance buffers to a compute shader that writes into two append buffers,
 * Result and ResultSplit. A caller runs BeginBatch, then AddInstances any number of times, then
 * EndBatch. BeginBatch captures the camera and settings, sizes the outputs and clears the command
 * buffer. AddInstances fills a fixed-size slot array and records one compute dispatch each time
 * the array fills. EndBatch pads and records the partial remainder, returns the slot array to the
 * shared pool and executes everything recorded. Kernel indices live in statics shared by every
 * batcher of the same T.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Collections;
using BrisaFen.Memory;

namespace BrisaFen.Rendering {
  public class GpuBatcher<T> : IDisposable where T : struct {
    /// <summary>
    /// Property ids are resolved once per closed type. The 32 Count and Instances ids give each
    /// batch slot its own count and buffer binding, which matches the cap of 32 that BeginBatch
    /// puts on batchSize.
    /// </summary>
    private static class ShaderId {
      public static readonly int
        ArgBuffer,
        CullDistance,
        SplitDistance,
        CompressionRange,
        CompressionBase,
        ReduceDensity,
        CameraPosition,
        CameraDirection,
        Result,
        ResultSplit;
      public static readonly int[]
        Count,
        Instances;

      static ShaderId() {
        ArgBuffer = Shader.PropertyToID("ArgBuffer");
        CullDistance = Shader.PropertyToID("CullDistance");
        SplitDistance = Shader.PropertyToID("SplitDistance");
        CompressionRange = Shader.PropertyToID("CompressionRange");
        CompressionBase = Shader.PropertyToID("CompressionBase");
        ReduceDensity = Shader.PropertyToID("ReduceDensity");
        CameraPosition = Shader.PropertyToID("CameraPosition");
        CameraDirection = Shader.PropertyToID("CameraDirection");
        Result = Shader.PropertyToID("Result");
        ResultSplit = Shader.PropertyToID("Result_Split");
        Count = new int[32];
        Instances = new int[32];
        for (int i = 0; i < Count.Length; i++) Count[i] = Shader.PropertyToID("Count" + i);
        for (int i = 0; i < Instances.Length; i++) Instances[i] = Shader.PropertyToID("Instances" + i);
      }
    }

    /// <summary>
    /// One pending input: a source buffer and how many of its instances the kernel should read.
    /// </summary>
    public struct BatchAdd {
      public ComputeBuffer Instances;
      public int Count;
      public int DestinationOffset;
    }

    private static class ShaderKernel {
      public static int[] AddInstances;
      public static int AddInstances1;
      public static int AddInstances2;
      public static int AddInstances4;
      public static int AddInstances8;
      public static int AddInstances16;
      public static int AddInstances32;
      public static int useDoubleBuffer;
    }

    private static int? _stereoRenderingMode;
    private static bool _searchedForStereoRenderingModeProperty;
    /// <summary>
    /// On first use, looks up the XR settings type by reflection across all loaded assemblies,
    /// which works without a compile-time reference to it. Assemblies whose GetType throws are
    /// skipped. The value read is cached, and the property returns true only when that value equals
    /// 2. If the type or property is missing, the search is not repeated and the result stays
    /// false.
    /// </summary>
    public bool UseDoubleBuffer {
      get {
        if (!_searchedForStereoRenderingModeProperty) {
          System.Type type = null;
          foreach (var assembly in System.AppDomain.CurrentDomain.GetAssemblies()) {
            try {
              type = assembly.GetType("UnityEngine.XR.XRSettings");
              if (type != null) break;
            } catch (System.Exception) { }
          }
          if (type != null) {
            var property = type.GetProperty("stereoRenderingMode", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            if (property != null) _stereoRenderingMode = (int)property.GetValue(null);
          }
          _searchedForStereoRenderingModeProperty = true;
        }
        return _stereoRenderingMode.HasValue && _stereoRenderingMode.Value == 2;
      }
    }

    private ComputeShader _computeShader;
    public ComputeBuffer Result { get; private set; }
    public ComputeBuffer ResultSplit { get; private set; }
    public int Count { get; private set; }

    private readonly int _maxSizeInMb;
    private readonly int _maxSizeInBytes;
    private readonly ComputeBuffer _dummyBuffer;

    private BatchAdd[] _groups;
    private int _groupIndex;

    private Vector3 _cameraPosition;
    private Vector3 _cameraDirection;

    private RenderSettings _renderSettings;
    private float? _splitDistance;
    private Vector2? _cullDistance;

    private readonly CommandBuffer _commandBuffer;

    private const int _maximumThreadCount = 65535;

    public GpuBatcher(int stride) {
      // Caps each output buffer at a quarter of the reported graphics memory, held between 128 and
      // 2048 MB. For example, 8192 MB gives 2048, 2048 MB gives 512 and 256 MB gives 128. The byte
      // limit counts 1,000,000 bytes per MB.
      _maxSizeInMb = (int)Mathf.Min(Mathf.Max(128, 0.25f * SystemInfo.graphicsMemorySize), 2048);
      _maxSizeInBytes = _maxSizeInMb * 1000 * 1000;
      // Both outputs start at 1024 elements with zeroed counters, and SetCapacity only ever grows
      // them.
      Result = new ComputeBuffer(1024, stride, ComputeBufferType.Append);
      Result.SetCounterValue(0);
      ResultSplit = new ComputeBuffer(1024, stride, ComputeBufferType.Append);
      ResultSplit.SetCounterValue(0);
      // One-element buffer that is bound to every unused Instances slot, so no slot of a
      // dispatched kernel is left unbound.
      _dummyBuffer = new ComputeBuffer(1, stride, ComputeBufferType.Default);

      _computeShader = Resources.Load<ComputeShader>("Nature Renderer");
      if (_computeShader == null) throw new System.Exception("Failed to load compute shader for Nature Renderer");

      _commandBuffer = new CommandBuffer { name = "GPU Batcher" };
      ShaderKernel.useDoubleBuffer = _computeShader.FindKernel("UseDoubleBuffer");
      ShaderKernel.AddInstances1 = _computeShader.FindKernel("AddInstances1");
      ShaderKernel.AddInstances2 = _computeShader.FindKernel("AddInstances2");
      ShaderKernel.AddInstances4 = _computeShader.FindKernel("AddInstances4");
      ShaderKernel.AddInstances8 = _computeShader.FindKernel("AddInstances8");
      ShaderKernel.AddInstances16 = _computeShader.FindKernel("AddInstances16");
      ShaderKernel.AddInstances32 = _computeShader.FindKernel("AddInstances32");
      // Entry n-1 holds the smallest kernel covering n slots: length 1 maps to AddInstances1, 2 to
      // AddInstances2, 3-4 to AddInstances4, 5-8 to AddInstances8, 9-16 to AddInstances16 and
      // 17-32 to AddInstances32. A batch of 5 therefore runs AddInstances8.
      ShaderKernel.AddInstances = new[] {
        ShaderKernel.AddInstances1,
        ShaderKernel.AddInstances2,
        ShaderKernel.AddInstances4, ShaderKernel.AddInstances4,
        ShaderKernel.AddInstances8, ShaderKernel.AddInstances8, ShaderKernel.AddInstances8, ShaderKernel.AddInstances8,
        ShaderKernel.AddInstances16, ShaderKernel.AddInstances16, ShaderKernel.AddInstances16, ShaderKernel.AddInstances16, ShaderKernel.AddInstances16, ShaderKernel.AddInstances16, ShaderKernel.AddInstances16, ShaderKernel.AddInstances16,
        ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32
      };
    }

    private bool _isDisposed = false;
    /// <summary>
    /// Repeated calls return at once. After the first call, BeginBatch, AddInstances and EndBatch
    /// throw ObjectDisposedException.
    /// </summary>
    public void Dispose() {
      if (_isDisposed) return;
      _isDisposed = true;

      _commandBuffer.Dispose();
      Result.Dispose();
      ResultSplit.Dispose();
      _dummyBuffer.Dispose();
    }

    /// <summary>
    /// Dispatches immediately on the shader rather than through the command buffer, with one thread
    /// group per submesh over the given argument buffer.
    /// </summary>
    public void SetDoubleBuffer(ComputeBuffer argBuffer, int subMeshCount) {
      _computeShader.SetBuffer(ShaderKernel.useDoubleBuffer, ShaderId.ArgBuffer, argBuffer);
      _computeShader.Dispatch(ShaderKernel.useDoubleBuffer, subMeshCount, 1, 1);
    }

    /// <summary>
    /// Must be paired with EndBatch, which frees the pooled slot array allocated here. A batchSize
    /// above 32 is cut to 32 because only 32 slots exist. Camera position and forward direction are
    /// stored only here, so moving the camera mid-batch does not change later dispatches.
    /// </summary>
    public void BeginBatch(int batchSize, int capacity, Camera camera, RenderSettings renderSettings, float? splitDistance, Vector2? cullDistance) {
      if (_isDisposed) throw new ObjectDisposedException("GPU Batcher");
      _renderSettings = renderSettings ?? throw new System.ArgumentNullException(nameof(renderSettings));

      _cameraPosition = camera.transform.position;
      _cameraDirection = camera.transform.TransformDirection(Vector3.forward);
      _splitDistance = splitDistance;
      _cullDistance = cullDistance;
      if (batchSize > 32) batchSize = 32;

      // SetCapacity may replace Result and ResultSplit, so buffer references read before
      // BeginBatch can point to disposed buffers; read the properties again after this call.
      SetCapacity(capacity);

      // The counters are reset after any resize, so both outputs start this batch empty.
      Count = 0;
      Result.SetCounterValue(0);
      ResultSplit.SetCounterValue(0);

      // The array length is exactly batchSize. Dispatch later picks the kernel from that length,
      // not from how many adds were made.
      _groups = MemoryPool.Shared.AllocArray<BatchAdd>(batchSize, clear: false, exact: true);
      _groupIndex = 0;

      // Drops the previous batch's commands, so EndBatch executes only the work recorded in this
      // batch.
      _commandBuffer.Clear();
    }

    public object EndBatch() {
      if (_isDisposed) throw new ObjectDisposedException("GPU Batcher");

      if (_groupIndex > 0) {
        // Unused slots get the one-element buffer and count 0, so the kernel chosen by full array
        // length reads nothing from them. When _groupIndex is 0, every add already went out in
        // full groups and nothing more is recorded.
        for (int i = _groupIndex; i < _groups.Length; i++) _groups[i] = new BatchAdd { Instances = _dummyBuffer, Count = 0 };
        Dispatch(_groups);
      }

      MemoryPool.Shared.Free(_groups);

      object commands = null;

      // Every dispatch recorded since BeginBatch runs here, in the order it was recorded.
      Graphics.ExecuteCommandBuffer(_commandBuffer);
      return commands;
    }

    /// <summary>
    /// A count of zero or less is ignored before the null check, so a null buffer with count 0 does
    /// not throw. When the last slot fills, a dispatch is recorded and the slots are overwritten
    /// from index 0. The command buffer already holds the earlier bindings.
    /// </summary>
    public void AddInstances(ComputeBuffer instances, int count) {
      if (_isDisposed) throw new ObjectDisposedException("GPU Batcher");
      if (count <= 0) return;
      if (instances == null) throw new System.ArgumentNullException(nameof(instances));

      _groups[_groupIndex] = new BatchAdd { Instances = instances, Count = count };
      _groupIndex++;
      if (_groupIndex == _groups.Length) {
        Dispatch(_groups);
        _groupIndex = 0;
      }
    }

    /// <summary>
    /// Records parameters and one dispatch into the command buffer; nothing runs on the GPU until
    /// EndBatch executes it.
    /// </summary>
    private void Dispatch(BatchAdd[] batches) {
      if (_isDisposed) throw new ObjectDisposedException("GPU Batcher");
      if (batches == null) throw new ArgumentNullException(nameof(batches));
      if (_computeShader == null) {
        _computeShader = Resources.Load<ComputeShader>("Nature Renderer");
        if (_computeShader == null) throw new System.Exception("Failed to load compute shader for Nature Renderer");
      }
      if (_dummyBuffer == null) throw new NullReferenceException("Dummy compute buffer was disposed or not loaded");

      int kernel = ShaderKernel.AddInstances[batches.Length - 1];

      // Count adds up every slot's count across all dispatches since BeginBatch. maxCount tracks
      // the largest single slot and sizes the dispatch.
      int maxCount = 0;
      for (int i = 0; i < batches.Length; i++) {
        Count += batches[i].Count;
        maxCount = Mathf.Max(maxCount, batches[i].Count);

        _commandBuffer.SetComputeIntParam(_computeShader, ShaderId.Count[i], batches[i].Count);
        _commandBuffer.SetComputeBufferParam(_computeShader, kernel, ShaderId.Instances[i], batches[i].Instances != null ? batches[i].Instances : _dummyBuffer);
      }
      // A batch whose slots are all empty records no dispatch, though the per-slot parameters
      // above are already recorded.
      if (maxCount == 0) return;

      // Slots from the batch length up to 32 are zeroed. A kernel sized for more slots than the
      // batch, such as 8 for a batch of 5, then reads count 0 there instead of values left by an
      // earlier dispatch.
      for (int i = batches.Length; i < ShaderId.Count.Length; i++) {
        _commandBuffer.SetComputeIntParam(_computeShader, ShaderId.Count[i], 0);
        _commandBuffer.SetComputeBufferParam(_computeShader, kernel, ShaderId.Instances[i], _dummyBuffer);
      }
      // With ReduceDensityAmount 0.25 and DensityDistance (20, 50), this sends (0.75, 20, 30, 0):
      // one minus the amount, the start distance and the span to the end. A zero or negative
      // amount sends (1, 0, 0, 0).
      _commandBuffer.SetComputeVectorParam(_computeShader, ShaderId.ReduceDensity, _renderSettings.ReduceDensityAmount > 0
          ? new Vector4(1 - _renderSettings.ReduceDensityAmount, _renderSettings.DensityDistance.x, _renderSettings.DensityDistance.y - _renderSettings.DensityDistance.x, 0)
          : new Vector4(1, 0, 0, 0));

      // Without an explicit cull range, the minimum is 0 and the maximum is the render settings'
      // detail rendering distance.
      _commandBuffer.SetComputeVectorParam(_computeShader, ShaderId.CullDistance, new Vector4(_cullDistance.HasValue ? _cullDistance.Value.x : 0, _cullDistance.HasValue ? _cullDistance.Value.y : _renderSettings.DetailRenderingDistance, 0, 0));

      // -1 is sent when no split distance was given.
      _commandBuffer.SetComputeFloatParam(_computeShader, ShaderId.SplitDistance, _splitDistance.HasValue ? _splitDistance.Value : -1);

      _commandBuffer.SetComputeVectorParam(_computeShader, ShaderId.CompressionBase, _renderSettings.CompressionBase);
      _commandBuffer.SetComputeVectorParam(_computeShader, ShaderId.CompressionRange, _renderSettings.CompressionRange);

      _commandBuffer.SetComputeVectorParam(_computeShader, ShaderId.CameraPosition, _cameraPosition);
      _commandBuffer.SetComputeVectorParam(_computeShader, ShaderId.CameraDirection, _cameraDirection);

      _commandBuffer.SetComputeBufferParam(_computeShader, kernel, ShaderId.Result, Result);
      _commandBuffer.SetComputeBufferParam(_computeShader, kernel, ShaderId.ResultSplit, ResultSplit);

      // Uses one thread group per 32 instances of the largest slot; for example, a maxCount of 100
      // gives 4 groups.
      int threads = Mathf.CeilToInt(maxCount / 32f);
      _commandBuffer.DispatchCompute(_computeShader, kernel, threads, 1, 1);
    }

    /// <summary>
    /// Grows both outputs to exactly count elements when count exceeds the current size, and never
    /// shrinks them; old contents are discarded. It throws OutOfMemoryException when count times
    /// stride passes the byte limit. For example, stride 64 with a 128 MB limit allows up to
    /// 2,000,000 elements.
    /// </summary>
    private void SetCapacity(int count) {
      if (count > Result.count) {
        int stride = Result.stride;
        if (count * stride > _maxSizeInBytes) throw new System.OutOfMemoryException("Buffer can't be larger than " + _maxSizeInMb + " MB");

        Result.Dispose();
        Result = new ComputeBuffer(count, stride, ComputeBufferType.Append);
        Result.SetCounterValue(0);
        ResultSplit.Dispose();
        ResultSplit = new ComputeBuffer(count, stride, ComputeBufferType.Append);
        ResultSplit.SetCounterValue(0);
      }
    }
  }
}
