// Stand-in for MiddleVR's vrSelectionManager (SWIG wrapper of the native selection manager): the module class only hands it on.
using System;
using System.Runtime.InteropServices;

public class vrSelectionManager
{
    private readonly HandleRef swigCPtr;

    internal vrSelectionManager(IntPtr cPtr, bool cMemoryOwn) { swigCPtr = new HandleRef(this, cPtr); }

    internal static HandleRef getCPtr(vrSelectionManager obj) => obj == null ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
}
