// Stand-in for Unity.Collections.LowLevel.Unsafe.NativeArrayUnsafeUtility: the address of a NativeArray's first element.
using SysUnsafe = System.Runtime.CompilerServices.Unsafe;

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class NativeArrayUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeArray<T> array) where T : struct =>
            array.m_Buffer == null || array.m_Buffer.Length == 0 ? null : SysUnsafe.AsPointer(ref array.m_Buffer[array.m_Offset]);
    }
}
