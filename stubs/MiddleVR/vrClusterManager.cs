// Stand-in for MiddleVR's vrClusterManager (SWIG wrapper of the native cluster manager): this node's role in the cluster (MiddleVR.VRStandIn.IsClient).
using System;
using System.Runtime.InteropServices;

public class vrClusterManager
{
    private readonly HandleRef swigCPtr;

    internal vrClusterManager(IntPtr cPtr, bool cMemoryOwn) { swigCPtr = new HandleRef(this, cPtr); }

    internal static HandleRef getCPtr(vrClusterManager obj) => obj == null ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;

    public bool IsClient() => MiddleVR.VRStandIn.IsClient;
}
