// Stand-in for MiddleVR's vrNode3D (SWIG wrapper of a native 3D node, e.g. the head or a hand): its world pose, in
// MiddleVR's frame (right-handed, Z up), and whether it moved since it was last read.
public class vrNode3D : vrObject
{
    private vrVec3 m_Position = new vrVec3();
    private vrQuat m_Orientation = new vrQuat();

    public vrNode3D(string iName) : base(iName) { }

    internal bool Changed { get; set; }

    public vrVec3 GetPositionWorld() => m_Position;
    public vrQuat GetOrientationWorld() => m_Orientation;

    public void SetPositionWorld(vrVec3 iPosition)
    {
        m_Position = iPosition;
        Changed = true;
    }

    public void SetOrientationWorld(vrQuat iOrientation)
    {
        m_Orientation = iOrientation;
        Changed = true;
    }
}
