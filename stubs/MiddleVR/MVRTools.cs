// Stand-in for MiddleVR's MVRTools (the SDK's Unity helpers): conversions between MiddleVR's frame (right-handed,
// Z up) and Unity's (left-handed, Y up) by swapping Y and Z, the raw matrix copy, and the log.
using UnityEngine;

public class MVRTools
{
    public static Vector3 ToUnity(vrVec3 iVec)
    {
        Vector3 result = Vector3.zero;
        return ToUnity(iVec, ref result);
    }

    public static Vector3 ToUnity(vrVec3 iVec, ref Vector3 oVec)
    {
        oVec = new Vector3(iVec.x(), iVec.z(), iVec.y());
        return oVec;
    }

    public static vrVec3 FromUnity(Vector3 iVec)
    {
        vrVec3 result = new vrVec3();
        return FromUnity(iVec, ref result);
    }

    public static vrVec3 FromUnity(Vector3 iVec, ref vrVec3 oVec)
    {
        if (oVec == null) oVec = new vrVec3();
        oVec.Set(iVec.x, iVec.z, iVec.y);
        return oVec;
    }

    // Swapping two axes mirrors the frame: the rotation axis is mirrored and the angle's sign flips,
    // which for a unit quaternion (x, y, z, w) gives (x, z, y, -w).
    public static Quaternion ToUnity(vrQuat iQuat)
    {
        Quaternion result = Quaternion.identity;
        return ToUnity(iQuat, ref result);
    }

    public static Quaternion ToUnity(vrQuat iQuat, ref Quaternion oQuat)
    {
        oQuat = new Quaternion(iQuat.x(), iQuat.z(), iQuat.y(), -iQuat.w());
        return oQuat;
    }

    public static vrQuat FromUnity(Quaternion iQuat)
    {
        vrQuat result = new vrQuat();
        return FromUnity(iQuat, ref result);
    }

    public static vrQuat FromUnity(Quaternion iQuat, ref vrQuat oQuat)
    {
        if (oQuat == null) oQuat = new vrQuat();
        oQuat.Set(iQuat.x, iQuat.z, iQuat.y, -iQuat.w);
        return oQuat;
    }

    /// <summary>The matrix as it is, value for value (no change of frame).</summary>
    public static Matrix4x4 RawToUnity(vrMatrix iM)
    {
        Matrix4x4 result = Matrix4x4.identity;
        return RawToUnity(iM, ref result);
    }

    public static Matrix4x4 RawToUnity(vrMatrix iM, ref Matrix4x4 oM)
    {
        for (uint row = 0; row < 4; row++)
            for (uint column = 0; column < 4; column++)
                oM[(int)row, (int)column] = iM.GetValue(row, column);
        return oM;
    }

    public static void Log(int iLogLevel, string iMsg) => QuaviTra.VRLog(iLogLevel, iMsg);

    public static void Log(string iMsg) => Log(0, iMsg);

    /// <summary>Has the engine finish the rendering it has queued, so the render texture is complete for the displays.</summary>
    public static void FlushUnityRenderEvent(RenderTexture iRenderTexture) => GL.Flush();
}
