/*
 * A growable list of structs whose backing array comes from a MemoryPool and goes back to it on
 * Dispose; only the first Count slots are live.
 */
using System;
using System.Collections.Generic;
using Unity.Collections.LowLevel.Unsafe;

namespace BrisaFen.Memory
{
    public class PooledList<T> : IDisposable, System.Collections.Generic.IEnumerable<T> where T : struct
    {
        private T[] _buffer;
        private readonly MemoryPool _pool;

        public int Count { get; private set; }
        /// <summary>
        /// Bounds come from the backing array, not Count, so slots past Count can be read and
        /// written.
        /// </summary>
        public T this[int index] { get { return _buffer[index]; }  set { _buffer[index] = value; } }

        public PooledList()
        {
            _pool = MemoryPool.Shared;
            _buffer = _pool.AllocArray<T>(4, false);
        }

        public PooledList(int capacity)
        {
            _pool = MemoryPool.Shared;
            _buffer = _pool.AllocArray<T>(capacity, false);
        }

        public PooledList(int capacity, MemoryPool pool)
        {
            _pool = pool ?? throw new ArgumentNullException();
            _buffer = _pool.AllocArray<T>(capacity, false);
        }

        public void Add(T value)
        {
            // Grows when only one free slot would remain: 15 items in a 16-slot buffer trigger a
            // request for 32, which the pool's power-of-two rounding leaves at 32.
            if (Count + 1 >= _buffer.Length) ArrayExtensions.Resize(ref _buffer, (Count + 1) * 2, _pool);
            _buffer[Count] = value;
            Count++;
        }

        /// <summary>
        /// Keeps the buffer and its contents; only Count resets.
        /// </summary>
        public void Clear()
        {
            Count = 0;
        }

        public void Dispose()
        {
            // Returns the buffer zeroed to the pool, so the list must not be used afterwards.
            _pool.Free(_buffer, true);
        }

        public void Sort(IComparer<T> comparer)
        {
            // Sorts only the live range [0, Count).
            Array.Sort(_buffer, 0, Count, comparer);
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (var i = 0; i < Count; i++)
                yield return _buffer[i];
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
