// Stand-in for Unity.Collections.LowLevel.Unsafe.UnsafeUtility: unmanaged memory through Marshal, sizes and copies of bytes.
using System;
using System.Runtime.InteropServices;
using SysUnsafe = System.Runtime.CompilerServices.Unsafe;

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class UnsafeUtility
    {
        public static int SizeOf<T>() where T : struct => SysUnsafe.SizeOf<T>();

        public static int AlignOf<T>() where T : struct => Math.Min(8, SysUnsafe.SizeOf<T>() & -SysUnsafe.SizeOf<T>());

        public static void* Malloc(long size, int alignment, Allocator allocator) => (void*)Marshal.AllocHGlobal(new IntPtr(Math.Max(size, 1)));

        public static void Free(void* memory, Allocator allocator)
        {
            if (memory != null) Marshal.FreeHGlobal((IntPtr)memory);
        }

        public static void MemClear(void* destination, long size) => SysUnsafe.InitBlockUnaligned(destination, 0, (uint)size);

        public static void MemCpy(void* destination, void* source, long size) => Buffer.MemoryCopy(source, destination, size, size);

        public static void MemMove(void* destination, void* source, long size) => Buffer.MemoryCopy(source, destination, size, size);

        public static int MemCmp(void* ptr1, void* ptr2, long size)
        {
            var a = (byte*)ptr1;
            var b = (byte*)ptr2;
            for (long i = 0; i < size; i++)
            {
                if (a[i] != b[i]) return a[i] < b[i] ? -1 : 1;
            }
            return 0;
        }

        public static void* AddressOf<T>(ref T output) where T : struct => SysUnsafe.AsPointer(ref output);
    }
}
