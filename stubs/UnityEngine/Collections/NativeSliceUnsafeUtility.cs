// Stand-in for Unity.Collections.LowLevel.Unsafe.NativeSliceUnsafeUtility: the address of a slice's first element.
namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class NativeSliceUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeSlice<T> slice) where T : struct => slice.m_Array.GetUnsafePtr();
    }
}
