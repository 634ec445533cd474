// Stand-in for MiddleVR's vrVec2 (SWIG wrapper of the native vector): the 2 components are kept here.
using System;
using System.Runtime.InteropServices;

public class vrVec2
{
    private float m_X;
    private float m_Y;

    public vrVec2() { }

    public vrVec2(float iX, float iY) { Set(iX, iY); }

    internal static HandleRef getCPtr(vrVec2 obj) => new HandleRef(obj, MiddleVR.VRStandIn.Pointer(obj));

    public float x() => m_X;
    public float y() => m_Y;

    public void Set(float iX, float iY) { m_X = iX; m_Y = iY; }
}
