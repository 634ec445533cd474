/*
 * Interface exposing a raw unmanaged buffer with element size and count.
 */
namespace BrisaFen.Memory
{
    public interface IUnmanagedArray
    {
        int Stride { get; }

        int Length { get; }

        unsafe void* GetUnsafePtr();
    }
}
