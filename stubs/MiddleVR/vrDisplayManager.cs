// Stand-in for MiddleVR's vrDisplayManager (SWIG wrapper of the native display manager): the stand-in kernel's cameras and viewports, and the graphics renderer.
using System;
using System.Linq;
using System.Runtime.InteropServices;

public class vrDisplayManager
{
    private readonly HandleRef swigCPtr;

    internal vrDisplayManager(IntPtr cPtr, bool cMemoryOwn) { swigCPtr = new HandleRef(this, cPtr); }

    internal static HandleRef getCPtr(vrDisplayManager obj) => obj == null ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;

    public vrCamera GetCamera(string iCameraName) => MiddleVR.VRStandIn.Cameras.FirstOrDefault(c => c.GetName() == iCameraName);

    public uint GetViewportsNb() => (uint)MiddleVR.VRStandIn.Viewports.Count;

    public vrViewport GetViewportByIndex(uint iIndex) => MiddleVR.VRStandIn.Viewports[(int)iIndex];

    public int GetGraphicsRenderer() => (int)MiddleVR.VRStandIn.GraphicsRenderer;
}
