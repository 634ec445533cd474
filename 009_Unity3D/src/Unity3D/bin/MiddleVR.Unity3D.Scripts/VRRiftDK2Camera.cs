/*
 * Per-eye camera component that owns one distortion mesh and keeps static counters shared by both
 * eye instances. When the second eye starts, it adds a VRRiftDK2CameraManager to the parent and
 * resets the start count. OnPreCull raises the pending count up to 2. When that count is 0, it
 * first clears the driver's EndOfFrame flag. OnPreCull does nothing until the manager supplies the
 * driver.
 */
using UnityEngine;

using MiddleVR;

[AddComponentMenu("")] // Not available in the menu

public class VRRiftDK2Camera : MonoBehaviour
{
    private static int s_PendingEyeCount = 0;
    private VRRiftDistortionMesh m_EyeMesh;
    private vrObject m_OculusDK2Driver;

    private static int s_InitializedEyeCount = 0;

    protected void Start() 
    {
        m_EyeMesh = new VRRiftDistortionMesh();
        StartCoroutine(EndOfFrameCoroutine());

        ++s_InitializedEyeCount;
        if(s_InitializedEyeCount == 2)
        {
            transform.parent.gameObject.AddComponent<VRRiftDK2CameraManager>();
            s_InitializedEyeCount = 0;
        }
    }
    
    protected void OnPreCull()
    {
        if(m_OculusDK2Driver == null)
            return;

        if(s_PendingEyeCount == 0)
            m_OculusDK2Driver.GetProperty("EndOfFrame").SetBool(false);

        if(s_PendingEyeCount < 2)
            ++s_PendingEyeCount;
    }

    public void _SetOculusDK2Driver(vrObject iDriver)
    {
        m_OculusDK2Driver = iDriver;
    }

    public void UpdateDistortionMesh(bool iIsRightEye)
    {
       m_EyeMesh.GenerateDistortionMesh(iIsRightEye);
    }

    public void DrawDistortionMesh()
    {
       m_EyeMesh.DrawDistortionMesh();
    }

    private void OnEndOfFrameCoroutine()
    {
        if (s_PendingEyeCount > 0)
        {
            --s_PendingEyeCount;
        }
    }

    private System.Collections.IEnumerator EndOfFrameCoroutine()
    {
        while (true)
        {
            // Resumes once per frame, so each eye removes at most one pending count per frame.
            yield return null;
            OnEndOfFrameCoroutine();
        }
    }
}
