// Stand-in for MiddleVR's vrKernel (SWIG wrapper of the native kernel): the stand-in kernel (MiddleVR.VRStandIn): its objects, its frame and its update.
using System;
using System.Runtime.InteropServices;

public class vrKernel
{
    private readonly HandleRef swigCPtr;

    internal vrKernel(IntPtr cPtr, bool cMemoryOwn) { swigCPtr = new HandleRef(this, cPtr); }

    internal static HandleRef getCPtr(vrKernel obj) => obj == null ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;

    public vrObject GetObject(string iObjectName) => MiddleVR.VRStandIn.GetObject(iObjectName);

    public uint GetFrame() => MiddleVR.VRStandIn.Frame;

    /// <summary>The kernel's per-frame update (the MiddleVR manager calls it once a frame).</summary>
    public void Update() => MiddleVR.VRStandIn.Update();
}
