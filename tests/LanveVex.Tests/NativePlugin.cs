using System.Runtime.InteropServices;

/// <summary>Reads the counters of the stand-in of MiddleVR's native rendering plug-in.</summary>
internal static class NativePlugin
{
    /// <summary>
    /// The argument selects a counter: 0 initialized (1 once set up), 1 camera copies, 2
    /// end-of-frame events, 3 id of the last camera copied.
    /// </summary>
    [DllImport("MiddleVR_UnityRendering")]
    private static extern int MiddleVR_StandIn_GetCount(int which);

    public static bool Initialized => MiddleVR_StandIn_GetCount(0) == 1;
    public static int CopyCameraCalls => MiddleVR_StandIn_GetCount(1);
    public static int EndOfFrameCalls => MiddleVR_StandIn_GetCount(2);
    public static int LastCopiedCamera => MiddleVR_StandIn_GetCount(3);
}
