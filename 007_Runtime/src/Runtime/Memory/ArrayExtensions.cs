/*
 * Static helpers that clear, grow and bulk-copy managed arrays, Unity NativeArrays and
 * NativeSlices of unmanaged structs as raw memory. The public Copy overloads check that native
 * arrays are created and wrap them in NativeSlices of the requested offset and count. They then
 * hand off to private CopyToFast overloads, which check bounds, take raw pointers and copy Length
 * times SizeOf<T> bytes. Resize grows by allocating through a MemoryPool, copying the old contents
 * in and freeing the old array, so the pool's counters see both arrays.
 */
using System;
using UnityEngine;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace BrisaFen.Memory
{
    public static class ArrayExtensions
    {
        public static unsafe void Clear<T>(ref NativeArray<T> array) where T : struct
        {
            // An array that was never created throws; a created but empty array returns without
            // touching memory.
            if(!array.IsCreated) throw new ArgumentNullException();
            if(array.Length <= 0) return;

            // Byte count example: 10 elements of a 12-byte struct clear 120 bytes.
            var size = array.Length * UnsafeUtility.SizeOf<T>();            
            UnsafeUtility.MemClear(array.GetUnsafePtr(), size);
        }

        /// <summary>
        /// Managed counterpart; zeroes every element of the array in place.
        /// </summary>
        public static void Clear<T>(ref T[] array)
        {
            Array.Clear(array, 0, array.Length);
        }

        /// <summary>
        /// Grows the caller's NativeArray in place through the ref parameter. A target size equal
        /// to the current length is a no-op, and non-positive sizes throw.
        /// </summary>
        public static void Resize<T>(this ref NativeArray<T> array, int size) where T : struct
        {
            if(!array.IsCreated) throw new ArgumentNullException();
            if(size <= 0) throw new ArgumentOutOfRangeException();
            if(array.Length == size) return;
            
            if(array.Length > size)
            {
            }
            else
            {
                // The new array comes from AllocNative without clearing, so elements past the old
                // length hold unspecified contents until written.
                var newArray = MemoryPool.Shared.AllocNative<T>(size);
                Copy<T>(array, 0, newArray, 0, array.Length);
                // The old buffer is disposed before the ref is replaced, so any other copy of the
                // old NativeArray struct refers to disposed memory after this.
                MemoryPool.Shared.Free(ref array);
                array = newArray;
            }
        }

        /// <summary>
        /// Managed counterpart that grows through the given MemoryPool, or through Array.Resize
        /// when pool is null. With a pool, AllocArray rounds the size up to a power of two, so
        /// asking for 22 yields a 32-element array, and the old array is pushed back into that
        /// pool.
        /// </summary>
        public static void Resize<T>(ref T[] array, int size, MemoryPool pool) where T : struct
        {
            if(size <= 0) throw new ArgumentOutOfRangeException();
            if(array.Length == size) return;

            if(array.Length > size) 
            {
            }
            else
            {
                if(pool != null)
                {
                    var newArray = pool.AllocArray<T>(size, false);
                    Copy<T>(array, 0, newArray, 0, array.Length); 
                    pool.Free<T>(array);
                    array = newArray;
                }
                else
                {
                    Array.Resize<T>(ref array, size);    
                }                            
            }
        }
        
        /// <summary>
        /// Copies the first count elements between two IUnmanagedArray instances, starting at index
        /// 0 of each. count must fit both lengths and the strides must match, so byteCount is count
        /// times that shared stride: for example, 8 elements of stride 16 move 128 bytes.
        /// </summary>
        public static unsafe void Copy(this IUnmanagedArray source, IUnmanagedArray destination, int count)
        {
            if (count > source.Length || count > destination.Length) throw new IndexOutOfRangeException();
            if (source.Stride != destination.Stride) throw new ArgumentException();
            
            int byteCount = count * source.Stride;

            void* dest = destination.GetUnsafePtr();
            void* src = source.GetUnsafePtr();
            UnsafeUtility.MemCpy(dest, src, byteCount);
        }

        public static void Copy<T>(T[,] source, T[,] destination) where T : struct
        {
            CopyToFast<T>(source, destination);
        }

        public static void Copy<T>(T[] source,int sourceOffset, T[] destination, int destinationOffset, int count) where T : struct
        {
            CopyToFast<T>(source, sourceOffset, destination, destinationOffset, count);
        }

        /// <summary>
        /// The destination slice is sized to count, and CopyToFast reads that many elements from
        /// source starting at sourceOffset.
        /// </summary>
        public static void Copy<T>(T[] source, int sourceOffset,  NativeArray<T> destination, int destinationOffset, int count) where T : struct
        {
            if (!destination.IsCreated) throw new ArgumentNullException();
            CopyToFast<T>(source, destination.Slice(destinationOffset, count), sourceOffset);
        }

        /// <summary>
        /// Both slices are built with the same count, so exactly count elements move.
        /// </summary>
        public static void Copy<T>(NativeArray<T> source, int sourceOffset, NativeArray<T> destination, int destinationOffset, int count) where T : struct
        {
            if (!source.IsCreated) throw new ArgumentNullException();
            if (!destination.IsCreated) throw new ArgumentNullException();

            CopyToFast<T>(new NativeSlice<T>(source, sourceOffset, count), new NativeSlice<T>(destination, destinationOffset, count));
        }

        /// <summary>
        /// Extension form; reads count elements from source at sourceOffset into destination from
        /// destinationOffset.
        /// </summary>
        public static void Copy<T>(this NativeArray<T> source, int sourceOffset,  T[] destination, int destinationOffset, int count) where T : struct
        {
            if (!source.IsCreated) throw new ArgumentNullException();
            
            CopyToFast<T>(new NativeSlice<T>(source, sourceOffset, count), destination, destinationOffset);
        }

        /// <summary>
        /// Copies min(source.Length, destination.Length) elements as one block starting at [0,0].
        /// Multidimensional arrays are stored row-major, so when shapes differ, elements land by
        /// flat position: copying a 2x3 array into a 3x2 array puts source[1,0] at
        /// destination[1,1].
        /// </summary>
        static unsafe void CopyToFast<T>(T[,] source, T[,] destination) where T : struct
        {
            int minLength = Mathf.Min(source.Length, destination.Length);

            int byteCount = minLength * UnsafeUtility.SizeOf<T>();

            void* dest = UnsafeUtility.AddressOf<T>(ref destination[0, 0]);
            void* src = UnsafeUtility.AddressOf<T>(ref source[0, 0]);
                
            UnsafeUtility.MemCpy(dest, src, byteCount);
        }

        /// <summary>
        /// count must be positive, and both ranges [offset, offset+count) must lie inside their
        /// arrays; for example, count 5 from sourceOffset 8 needs source.Length of at least 13.
        /// This overload uses MemCpy, unlike the slice-to-slice overload, which uses MemMove.
        /// </summary>
        static unsafe void CopyToFast<T>(T[] source, int sourceOffset, T[] destination, int destinationOffset, int count) where T : struct
        {
            if (count <= 0) throw new ArgumentOutOfRangeException("count");
            if (sourceOffset < 0 || sourceOffset + count > source.Length) throw new ArgumentOutOfRangeException("sourceOffset");
            if (destinationOffset < 0 || destinationOffset + count > destination.Length) throw new ArgumentOutOfRangeException("destinationOffset");
            
            int byteCount = count * UnsafeUtility.SizeOf<T>();

            void* dest = UnsafeUtility.AddressOf<T>(ref destination[destinationOffset]);
            void* src = UnsafeUtility.AddressOf<T>(ref source[sourceOffset]);
                
            UnsafeUtility.MemCpy(dest, src, byteCount);
        }

        /// <summary>
        /// Fills the whole destination slice, reading destination.Length elements from source
        /// starting at offset. The check requires that many elements to remain in source after
        /// offset.
        /// </summary>
        static unsafe void CopyToFast<T>(T[] source, NativeSlice<T> destination, int offset) where T : struct
        {
            if (offset < 0 || offset + destination.Length > source.Length) throw new ArgumentOutOfRangeException("offset");

            int byteCount = destination.Length * UnsafeUtility.SizeOf<T>();

            void* dest = NativeSliceUnsafeUtility.GetUnsafePtr(destination);
            void* src = UnsafeUtility.AddressOf<T>(ref source[offset]);
                
            UnsafeUtility.MemCpy(dest, src, byteCount);
        }

        /// <summary>
        /// The destination must be at least as long as the source, and exactly source.Length
        /// elements are copied. MemMove keeps the result correct when both slices view the same
        /// buffer and overlap, which GroupedList relies on when it shifts data within its own
        /// NativeArray.
        /// </summary>
        static unsafe void CopyToFast<T>(NativeSlice<T> source, NativeSlice<T> destination) where T : struct
        {
            if (source.Length > destination.Length) throw new ArgumentOutOfRangeException();

            var min = source.Length;
            int byteCount = source.Length * UnsafeUtility.SizeOf<T>();

            void* dest = NativeSliceUnsafeUtility.GetUnsafePtr(destination);
            void* src = NativeSliceUnsafeUtility.GetUnsafePtr(source);
                
            UnsafeUtility.MemMove(dest, src, byteCount);
        }

        /// <summary>
        /// Copies the whole source slice into destination beginning at offset. offset must be
        /// non-negative, and destination must have at least source.Length slots from offset on.
        /// </summary>
        static unsafe void CopyToFast<T>(NativeSlice<T> source, T[] destination, int offset) where T : struct
        {
            if (offset < 0) throw new ArgumentOutOfRangeException("offset");
            if (source.Length > destination.Length - offset) throw new ArgumentOutOfRangeException();

            var min = source.Length;
            int byteCount = source.Length * UnsafeUtility.SizeOf<T>();

            void* dest = UnsafeUtility.AddressOf<T>(ref destination[offset]);
            void* src = NativeSliceUnsafeUtility.GetUnsafePtr(source);
                
            UnsafeUtility.MemCpy(dest, src, byteCount);
        }
    }
}
