// Stand-in for UnityEngine.ComputeBuffer: count x stride bytes in memory (no GPU), written by SetData and read by
// GetData; an append buffer's counter is what SetCounterValue set, and CopyCount writes it into another buffer.
using System;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine
{
    public sealed class ComputeBuffer : IDisposable
    {
        private byte[] m_Data;
        private uint m_Counter;

        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default) { }

        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            if (count <= 0 || stride <= 0) throw new ArgumentException("Compute buffer count and stride must be positive.");
            this.count = count;
            this.stride = stride;
            this.type = type;
            m_Data = new byte[count * stride];
        }

        public int count { get; }
        public int stride { get; }
        public ComputeBufferType type { get; }
        public string name { get; set; }

        public bool IsValid() => m_Data != null;

        public void SetData(Array data) => SetData(data, 0, 0, data.Length);

        public void SetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count)
        {
            var size = Marshal.SizeOf(data.GetType().GetElementType());
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try { Marshal.Copy(handle.AddrOfPinnedObject() + managedBufferStartIndex * size, Data, computeBufferStartIndex * size, count * size); }
            finally { handle.Free(); }
        }

        public void SetData<T>(NativeArray<T> data, int nativeBufferStartIndex, int computeBufferStartIndex, int count) where T : struct
        {
            var size = Marshal.SizeOf(typeof(T));
            var source = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(data.ToArray(), nativeBufferStartIndex, count));
            source.CopyTo(new Span<byte>(Data, computeBufferStartIndex * size, count * size));
        }

        public void GetData(Array data)
        {
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try { Marshal.Copy(Data, 0, handle.AddrOfPinnedObject(), Math.Min(Data.Length, Buffer.ByteLength(data))); }
            finally { handle.Free(); }
        }

        public void SetCounterValue(uint counterValue) => m_Counter = counterValue;

        public static void CopyCount(ComputeBuffer src, ComputeBuffer dst, int dstOffsetBytes) =>
            BitConverter.GetBytes(src.m_Counter).CopyTo(dst.Data, dstOffsetBytes);

        public void Release() => m_Data = null;

        public void Dispose() => Release();

        private byte[] Data => m_Data ?? throw new ObjectDisposedException("ComputeBuffer");
    }
}
