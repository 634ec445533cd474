// Stand-in for Unity.Collections.NativeSlice<T>: a view of part of a NativeArray (the same memory).
namespace Unity.Collections
{
    public struct NativeSlice<T> where T : struct
    {
        internal NativeArray<T> m_Array;

        public NativeSlice(NativeArray<T> array, int start, int length)
        {
            m_Array = array.GetSubArray(start, length);
        }

        public int Length => m_Array.Length;

        public T this[int index]
        {
            get => m_Array[index];
            set => m_Array[index] = value;
        }
    }
}
