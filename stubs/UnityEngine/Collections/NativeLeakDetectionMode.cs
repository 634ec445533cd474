// Stand-in for Unity.Collections.NativeLeakDetectionMode.
namespace Unity.Collections
{
    public enum NativeLeakDetectionMode
    {
        Disabled = 1,
        Enabled = 2,
        EnabledWithStackTrace = 3
    }
}
