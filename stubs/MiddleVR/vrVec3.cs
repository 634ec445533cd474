// Stand-in for MiddleVR's vrVec3 (SWIG wrapper of the native vector): the 3 components are kept here.
using System;
using System.Runtime.InteropServices;

public class vrVec3
{
    private float m_X;
    private float m_Y;
    private float m_Z;

    public vrVec3() { }

    public vrVec3(float iX, float iY, float iZ) { Set(iX, iY, iZ); }

    internal static HandleRef getCPtr(vrVec3 obj) => new HandleRef(obj, MiddleVR.VRStandIn.Pointer(obj));

    public float x() => m_X;
    public float y() => m_Y;
    public float z() => m_Z;

    public void Set(float iX, float iY, float iZ) { m_X = iX; m_Y = iY; m_Z = iZ; }
}
