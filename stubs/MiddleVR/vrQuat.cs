// Stand-in for MiddleVR's vrQuat (SWIG wrapper of the native quaternion): x, y, z, w kept here; the default is the identity.
using System.Runtime.InteropServices;

public class vrQuat
{
    private float m_X;
    private float m_Y;
    private float m_Z;
    private float m_W = 1f;

    public vrQuat() { }

    public vrQuat(float iX, float iY, float iZ, float iW) { Set(iX, iY, iZ, iW); }

    internal static HandleRef getCPtr(vrQuat obj) => new HandleRef(obj, MiddleVR.VRStandIn.Pointer(obj));

    public float x() => m_X;
    public float y() => m_Y;
    public float z() => m_Z;
    public float w() => m_W;

    public void Set(float iX, float iY, float iZ, float iW) { m_X = iX; m_Y = iY; m_Z = iZ; m_W = iW; }
}
