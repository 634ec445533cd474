// Stand-in for MiddleVR's vrValue (SWIG wrapper of the native variant value): a bool, a byte buffer, a vrVec2,
// a vrMatrix, or an array of ints, vrVec2 or vrVec3, kept here. An array's size counts its elements; GetFloat
// reads its components one after the other.
using System;

public class vrValue
{
    private readonly object m_Data;

    public vrValue(bool iValue) { m_Data = iValue; }
    public vrValue(byte[] iBuffer) { m_Data = (byte[])iBuffer.Clone(); }
    public vrValue(vrVec2 iValue) { m_Data = iValue; }
    public vrValue(vrMatrix iValue) { m_Data = iValue; }
    public vrValue(int[] iValues) { m_Data = (int[])iValues.Clone(); }
    public vrValue(vrVec2[] iValues) { m_Data = Array.ConvertAll(iValues, v => new[] { v.x(), v.y() }); }
    public vrValue(vrVec3[] iValues) { m_Data = Array.ConvertAll(iValues, v => new[] { v.x(), v.y(), v.z() }); }

    public bool GetBool() => m_Data is bool b && b;
    public byte[] GetBuffer() => m_Data is byte[] buffer ? (byte[])buffer.Clone() : new byte[0];
    public vrVec2 GetVec2() => m_Data as vrVec2 ?? new vrVec2();
    public vrMatrix GetMatrix() => m_Data as vrMatrix ?? new vrMatrix();
    public uint GetArraySize() => m_Data is Array array ? (uint)array.Length : 0u;
    public int GetInt(uint iIndex) => m_Data is int[] ints ? ints[iIndex] : 0;

    public float GetFloat(uint iIndex)
    {
        if (m_Data is float[][] vectors)
        {
            int size = vectors.Length == 0 ? 1 : vectors[0].Length;
            return vectors[iIndex / size][iIndex % size];
        }
        return m_Data is int[] ints ? ints[iIndex] : 0f;
    }
}
