// Stand-in for Unity.Collections.NativeSliceExtensions: NativeArray.Slice.
namespace Unity.Collections
{
    public static class NativeSliceExtensions
    {
        public static NativeSlice<T> Slice<T>(this NativeArray<T> array, int start, int length) where T : struct => new NativeSlice<T>(array, start, length);
    }
}
