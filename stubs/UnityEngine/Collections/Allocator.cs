// Stand-in for Unity.Collections.Allocator and NativeArrayOptions (managed memory in the stand-in).
namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid,
        None,
        Temp,
        TempJob,
        Persistent
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory,
        ClearMemory
    }
}
