// Stand-in for MiddleVR's vrProperty (SWIG wrapper of a native object property): a named value of a kernel object.
public class vrProperty
{
    private readonly string m_Name;
    private vrValue m_Value;

    internal vrProperty(string iName, vrValue iValue)
    {
        m_Name = iName;
        m_Value = iValue;
    }

    public bool GetBool() => m_Value.GetBool();
    public void SetBool(bool iValue) => m_Value = new vrValue(iValue);
    public uint GetArraySize() => m_Value.GetArraySize();
    public int GetInt(uint iIndex) => m_Value.GetInt(iIndex);
    public float GetFloat(uint iIndex) => m_Value.GetFloat(iIndex);
    public vrVec2 GetVec2() => m_Value.GetVec2();
    public vrMatrix GetMatrix() => m_Value.GetMatrix();
}
