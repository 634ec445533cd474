// Stand-in for MiddleVR's vrPhysicsManager (SWIG wrapper of the native physics manager): the module class only hands it on.
using System;
using System.Runtime.InteropServices;

public class vrPhysicsManager
{
    private readonly HandleRef swigCPtr;

    internal vrPhysicsManager(IntPtr cPtr, bool cMemoryOwn) { swigCPtr = new HandleRef(this, cPtr); }

    internal static HandleRef getCPtr(vrPhysicsManager obj) => obj == null ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
}
