// Stand-in for Unity.Collections.NativeArray<T>: a buffer of structs over managed bytes, so that Reinterpret
// views the same memory as another struct type of a fitting size.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        internal byte[] m_Buffer;
        internal int m_Offset;
        private int m_Length;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            m_Buffer = new byte[length * Unsafe.SizeOf<T>()];
            m_Offset = 0;
            m_Length = length;
        }

        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator)
        {
            CopyFrom(array);
        }

        internal NativeArray(byte[] buffer, int offset, int length)
        {
            m_Buffer = buffer;
            m_Offset = offset;
            m_Length = length;
        }

        public int Length => m_Length;
        public bool IsCreated => m_Buffer != null;

        private Span<T> Span => MemoryMarshal.Cast<byte, T>(new Span<byte>(m_Buffer, m_Offset, m_Length * Unsafe.SizeOf<T>()));

        public T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)m_Length) throw new IndexOutOfRangeException(string.Format("Index {0} is out of range of '{1}' Length.", index, m_Length));
                return Span[index];
            }
            set
            {
                if ((uint)index >= (uint)m_Length) throw new IndexOutOfRangeException(string.Format("Index {0} is out of range of '{1}' Length.", index, m_Length));
                Span[index] = value;
            }
        }

        public static bool operator ==(NativeArray<T> left, NativeArray<T> right) => left.m_Buffer == right.m_Buffer && left.m_Offset == right.m_Offset && left.m_Length == right.m_Length;
        public static bool operator !=(NativeArray<T> left, NativeArray<T> right) => !(left == right);
        public override bool Equals(object obj) => obj is NativeArray<T> other && this == other;
        public override int GetHashCode() => (m_Buffer?.GetHashCode() ?? 0) ^ m_Offset ^ (m_Length << 16);

        public NativeArray<U> Reinterpret<U>() where U : struct
        {
            var bytes = m_Length * Unsafe.SizeOf<T>();
            if (bytes % Unsafe.SizeOf<U>() != 0) throw new InvalidOperationException("Types of different sizes can't be reinterpreted.");
            return new NativeArray<U>(m_Buffer, m_Offset, bytes / Unsafe.SizeOf<U>());
        }

        public NativeArray<T> GetSubArray(int start, int length) => new NativeArray<T>(m_Buffer, m_Offset + start * Unsafe.SizeOf<T>(), length);

        public void CopyFrom(T[] array) => new Span<T>(array, 0, m_Length).CopyTo(Span);
        public void CopyTo(T[] array) => Span.CopyTo(new Span<T>(array));
        public T[] ToArray() => Span.ToArray();

        public void Dispose()
        {
            m_Buffer = null;
            m_Length = 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (var i = 0; i < m_Length; i++) yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
