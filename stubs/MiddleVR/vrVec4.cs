// Stand-in for MiddleVR's vrVec4 (SWIG wrapper of the native vector): the 4 components are kept here.
using System;
using System.Runtime.InteropServices;

public class vrVec4
{
    private float m_X;
    private float m_Y;
    private float m_Z;
    private float m_W;

    public vrVec4() { }

    public vrVec4(float iX, float iY, float iZ, float iW) { Set(iX, iY, iZ, iW); }

    internal static HandleRef getCPtr(vrVec4 obj) => new HandleRef(obj, MiddleVR.VRStandIn.Pointer(obj));

    public float x() => m_X;
    public float y() => m_Y;
    public float z() => m_Z;
    public float w() => m_W;

    public void Set(float iX, float iY, float iZ, float iW) { m_X = iX; m_Y = iY; m_Z = iZ; m_W = iW; }
}
