// Stand-in for MiddleVR's vrInteractionManager (SWIG wrapper of the native interaction manager): the module class only hands it on.
using System;
using System.Runtime.InteropServices;

public class vrInteractionManager
{
    private readonly HandleRef swigCPtr;

    internal vrInteractionManager(IntPtr cPtr, bool cMemoryOwn) { swigCPtr = new HandleRef(this, cPtr); }

    internal static HandleRef getCPtr(vrInteractionManager obj) => obj == null ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
}
