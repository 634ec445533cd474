// Stand-in for MiddleVR's vrCamera (SWIG wrapper of a native display camera): its name and id.
public class vrCamera
{
    private readonly string m_Name;
    private readonly uint m_Id;

    internal vrCamera(string iName, uint iId)
    {
        m_Name = iName;
        m_Id = iId;
    }

    public string GetName() => m_Name;
    public uint GetId() => m_Id;
}
