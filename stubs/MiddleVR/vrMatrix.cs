// Stand-in for MiddleVR's vrMatrix (SWIG wrapper of the native 4x4 matrix): the 16 values kept here, row by row;
// the default is the identity.
using System;
using System.Runtime.InteropServices;

public class vrMatrix
{
    private readonly float[] m_Values = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

    public vrMatrix() { }

    public vrMatrix(float[] iRowMajorValues) { Array.Copy(iRowMajorValues, m_Values, 16); }

    internal vrMatrix(IntPtr cPtr, bool cMemoryOwn)
    {
        var source = MiddleVR.VRStandIn.FromPointer<vrMatrix>(cPtr);
        if (source != null) Array.Copy(source.m_Values, m_Values, 16);
    }

    internal static HandleRef getCPtr(vrMatrix obj) => new HandleRef(obj, MiddleVR.VRStandIn.Pointer(obj));

    public float GetValue(uint iRow, uint iColumn) => m_Values[iRow * 4 + iColumn];

    public void SetValue(uint iRow, uint iColumn, float iValue) => m_Values[iRow * 4 + iColumn] = iValue;
}
