/*
 * On each repaint of a camera that renders into a target texture, fires the plugin's copy-camera
 * callback. It passes the id of the vrCamera named like this GameObject, or -1 while none is
 * found. The lookup is retried on each repaint until it succeeds.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using LanveVex;

// MiddleVR
using MiddleVR;

[AddComponentMenu("")] // Not available in the menu
public class MVRCameraCB : MonoBehaviour {

    // Keep track of the vrCamera associated with the GameObject
    private vrCamera Camera = null;

    #region Imports from PluginInterface

    [DllImport("MiddleVR_UnityRendering")]
    private static extern System.IntPtr MiddleVR_Get_CopyCamera_Callback();

    #endregion

    protected void OnGUI()
    {
        if(GetComponent<Camera>().targetTexture != null && Event.current.type == EventType.Repaint)
        {
            if (Camera == null)
            {
                Camera = QuaviTra.VRDisplayMgr.GetCamera(name);
            }

            int lCameraId = -1;
            if (Camera != null)
            {
                lCameraId = (int)Camera.GetId();
            }

            GL.IssuePluginEvent(MiddleVR_Get_CopyCamera_Callback(), lCameraId);
        }
    }
}
