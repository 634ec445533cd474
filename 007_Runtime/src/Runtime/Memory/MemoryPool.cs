/*
 * Recycles managed arrays of unmanaged structs and keeps byte and array counts for them and for
 * native arrays. Freed managed arrays are pushed onto a stack keyed by element type and then by
 * length: _pool holds one-dimensional arrays and _pool2 two-dimensional ones. AllocArray pops from
 * these stacks before allocating anything new. Native arrays are not recycled: AllocNative creates
 * a persistent NativeArray and Free disposes it, changing only the counters. Counter updates and
 * pool access happen inside a Lock on the instance, and the other memory classes here use Shared.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using BrisaFen.Threading;

namespace BrisaFen.Memory
{
    public class MemoryPool
    {
        public static readonly MemoryPool Shared = new MemoryPool();
        /// <summary>
        /// One pooled entry; only Array is read back when reusing.
        /// </summary>
        private struct PooledArray
        {
            public object Array;
            public int Length;
            public bool IsNative;
        }

        /// <summary>
        /// Element type, then length, then a stack of free one-dimensional arrays.
        /// </summary>
        private Dictionary<Type, Dictionary<int, Stack<PooledArray>>> _pool = new Dictionary<Type, Dictionary<int, Stack<PooledArray>>>();

        /// <summary>
        /// Same layout for two-dimensional arrays, keyed by total element count.
        /// </summary>
        private Dictionary<Type, Dictionary<int, Stack<PooledArray>>> _pool2 = new Dictionary<Type, Dictionary<int, Stack<PooledArray>>>();

        private static FieldInfo _nativeLeakDetectionMode;
        private static int _nativeLeakDetectionModeValue;

        /// <summary>
        /// Arrays handed out and not yet freed, native ones included, and arrays waiting in the
        /// pools.
        /// </summary>
        public int ArraysInUse { get; private set; } = 0;
        public int ArraysInPool { get; private set; } = 0;

        public long Memory { get => MemoryInUse + MemoryReserved; }
        /// <summary>
        /// Bytes in arrays handed out and bytes held by pooled arrays, each computed as element
        /// count times SizeOf&lt;T&gt;.
        /// </summary>
        public int MemoryInUse { get; private set; }
        public int MemoryReserved { get; private set; }

        /// <summary>
        /// Allocates and disposes a small persistent native array; no counter changes.
        /// </summary>
        public void Touch()
        {
            var x = new NativeArray<float>(4, Allocator.Persistent, NativeArrayOptions.ClearMemory);
            x.Dispose();
        }
        
        /// <summary>
        /// Drops every pooled array so the garbage collector can reclaim them, while arrays already
        /// handed out stay counted as in use. With runGarbageCollector true, a full collection up
        /// to generation 2 follows, outside the lock.
        /// </summary>
        public void ReleaseUnused(bool runGarbageCollector)
        {
            using (new Lock(this))
            {
                _pool.Clear();
                _pool2.Clear();
                ArraysInPool = 0;
                MemoryReserved = 0;
            }

            if (runGarbageCollector) GC.Collect(2);
        }

        public NativeArray<T> AllocNative<T>(int size, bool clear = false) where T : struct
        {
            // On the first call, reads the private static leak-detection mode field of
            // NativeLeakDetection by reflection, stores its value and sets the field to 1.
            if(_nativeLeakDetectionMode == null)
            {
                _nativeLeakDetectionMode = typeof(NativeLeakDetection).GetField("s_NativeLeakDetectionMode", BindingFlags.NonPublic | BindingFlags.Static);
                _nativeLeakDetectionModeValue = (int)_nativeLeakDetectionMode.GetValue(null);
                _nativeLeakDetectionMode.SetValue(null, 1);
            }

            using (new Lock(this))
            {
                // Counted before allocating; clear selects zeroed instead of uninitialized memory.
                MemoryInUse += UnsafeUtility.SizeOf<T>() * size;
                ArraysInUse++;
                var result = new NativeArray<T>(size, Allocator.Persistent, clear ? NativeArrayOptions.ClearMemory : NativeArrayOptions.UninitializedMemory);
                return result;
            }
        }

        /// <summary>
        /// Reuse needs a pooled array with the same total count, and only the array on top of that
        /// stack is checked for the same first dimension. Example: a freed 4x6 array sits under key
        /// 24, so a 4x6 request reuses it but a 6x4 request allocates new.
        /// </summary>
        public T[,] AllocArray<T>(int sizeX, int sizeY, bool clear) where T : struct
        {
            var actualTypeSize = UnsafeUtility.SizeOf<T>();
            var actualSize = sizeX * sizeY;

            using (new Lock(this))
            {
                if (!_pool2.TryGetValue(typeof(T), out Dictionary<int, Stack<PooledArray>> arraysOfType))
                    _pool2[typeof(T)] = arraysOfType = new Dictionary<int, Stack<PooledArray>>();

                if (arraysOfType.Count > 0)
                {
                    if (arraysOfType.TryGetValue(actualSize, out Stack<PooledArray> sameArrays) && sameArrays != null && sameArrays.Count > 0 && ((T[,])sameArrays.Peek().Array).GetLength(0) == sizeX)
                    {
                        var recycled = (T[,])sameArrays.Pop().Array;
                        if (clear) Array.Clear(recycled, 0, actualSize);
                        MemoryReserved -= recycled.Length * actualTypeSize;
                        MemoryInUse += recycled.Length * actualTypeSize;
                        ArraysInPool--;
                        ArraysInUse++;
                        return recycled;
                    }
                }

                // Allocate new if no reusables were found
                MemoryInUse += actualSize * actualTypeSize;
                ArraysInUse++;
                // A new managed array is already zeroed by the runtime, so clear only matters for
                // recycled ones.
                var result = new T[sizeX, sizeY];
                return result;
            }
        }

        /// <summary>
        /// Non-positive sizes become 1. Unless exact is set, the size rounds up to a power of two
        /// (100 becomes 128), so the result may be longer than asked for and callers should track
        /// their own count rather than rely on Length.
        /// </summary>
        public T[] AllocArray<T>(int size, bool clear, bool exact = false) where T : struct
        {
            if (!(size > 0)) size = 1;

            var actualSize = exact ? size : Mathf.NextPowerOfTwo(size);
            var actualTypeSize = UnsafeUtility.SizeOf<T>();

            using (new Lock(this))
            {
                if (!_pool.TryGetValue(typeof(T), out Dictionary<int, Stack<PooledArray>> arraysOfType))
                    _pool[typeof(T)] = arraysOfType = new Dictionary<int, Stack<PooledArray>>();

                if (arraysOfType.Count > 0)
                {
                    if (arraysOfType.TryGetValue(actualSize, out Stack<PooledArray> sameArrays) && sameArrays != null && sameArrays.Count > 0)
                    {
                        var recycled = (T[])sameArrays.Pop().Array;
                        if(clear) ArrayExtensions.Clear(ref recycled);
                        MemoryReserved -= recycled.Length * actualTypeSize;
                        MemoryInUse += recycled.Length * actualTypeSize;
                        ArraysInPool--;
                        ArraysInUse++;
                        return recycled;
                    }
                    else
                    {
                        // With no stack for the exact size, the first non-empty stack of equal or
                        // greater length in dictionary enumeration order is used, so a 128 request
                        // can receive a much longer array.
                        if(!exact)
                        {
                            foreach (var kvp in arraysOfType)
                                if (kvp.Key >= actualSize && kvp.Value != null && kvp.Value.Count > 0)
                                {
                                    var recycled = (T[])kvp.Value.Pop().Array;
                                    if(clear) ArrayExtensions.Clear(ref recycled);
                                    // Counters move by the recycled array's own length, which can
                                    // exceed the requested size.
                                    MemoryReserved -= recycled.Length * actualTypeSize;
                                    MemoryInUse += recycled.Length * actualTypeSize;
                                    ArraysInPool--;
                                    ArraysInUse++;
                                    return recycled;
                                }
                        }                       
                    }
                }

                // Allocate new if no reusables were found
                MemoryInUse += actualSize * actualTypeSize;
                ArraysInUse++;
                var result = new T[actualSize];
                return result;
            }
        }


        /// <summary>
        /// Arrays never created are ignored; because the parameter is by ref, Dispose acts on the
        /// caller's variable rather than a copy.
        /// </summary>
        public void Free<T>(ref NativeArray<T> array) where T : struct
        {
            if (!array.IsCreated) return;
            using (new Lock(this))
            {
                MemoryInUse -= UnsafeUtility.SizeOf<T>() * array.Length;
                ArraysInUse--;
                array.Dispose();
            }
        }


        /// <summary>
        /// Null or empty arrays are ignored. The array is keyed by its total length and moves from
        /// in-use to reserved in the counters; nothing checks that it came from this pool.
        /// </summary>
        public void Free<T>(T[,] array) where T : struct
        {
            if (array == null || array.Length == 0) return;
            using (new Lock(this))
            {
                if (!_pool2.TryGetValue(typeof(T), out var arraysOfType) || arraysOfType == null) _pool2[typeof(T)] = arraysOfType = new Dictionary<int, Stack<PooledArray>>();
                if (!arraysOfType.TryGetValue(array.Length, out var sameArrays) || sameArrays == null) arraysOfType[array.Length] = sameArrays = new Stack<PooledArray>();

                MemoryInUse -= UnsafeUtility.SizeOf<T>() * array.Length;
                ArraysInUse--;
                MemoryReserved += UnsafeUtility.SizeOf<T>() * array.Length;
                ArraysInPool++;
                sameArrays.Push(new PooledArray() { Array = array, Length = array.Length, IsNative = false });
            }
        }

        public void Free<T>(T[] array) where T : struct
        {
            Free<T>(array, false);
        }

        /// <summary>
        /// Same as the two-dimensional Free but for _pool. With clear, the contents are zeroed
        /// before the array is pushed, so its next user sees zeros.
        /// </summary>
        public void Free<T>(T[] array, bool clear) where T : struct
        {
            if (array == null || array.Length == 0) return;
            using (new Lock(this))
            {
                if (!_pool.TryGetValue(typeof(T), out var arraysOfType) || arraysOfType == null) _pool[typeof(T)] = arraysOfType = new Dictionary<int, Stack<PooledArray>>();
                if (!arraysOfType.TryGetValue(array.Length, out var sameArrays) || sameArrays == null) arraysOfType[array.Length] = sameArrays = new Stack<PooledArray>();

                if(clear)
                    ArrayExtensions.Clear(ref array);

                MemoryInUse -= UnsafeUtility.SizeOf<T>() * array.Length;
                ArraysInUse--;
                MemoryReserved += UnsafeUtility.SizeOf<T>() * array.Length;
                ArraysInPool++;
                sameArrays.Push(new PooledArray() { Array = array, Length = array.Length, IsNative = false });
            }
        }
    }
}
