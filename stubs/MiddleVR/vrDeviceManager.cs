// Stand-in for MiddleVR's vrDeviceManager (SWIG wrapper of the native device manager): no device is present; the module class only hands it on.
using System;
using System.Runtime.InteropServices;

public class vrDeviceManager
{
    private readonly HandleRef swigCPtr;

    internal vrDeviceManager(IntPtr cPtr, bool cMemoryOwn) { swigCPtr = new HandleRef(this, cPtr); }

    internal static HandleRef getCPtr(vrDeviceManager obj) => obj == null ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
}
