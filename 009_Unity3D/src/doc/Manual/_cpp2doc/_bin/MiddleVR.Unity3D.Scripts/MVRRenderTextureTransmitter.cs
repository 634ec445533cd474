/*
 * Connects a Unity camera's render texture to a vrRenderTexture and drives rendering callbacks
 * into the MiddleVR plugin. OnGUI hands the texture's native handle to the driver whenever
 * m_SendRenderTextures is set: after OnGUI creates the texture, or at the end of the frame in
 * which the texture is replaced. The flag stays set until a handoff succeeds. In end-of-frame mode
 * the camera is disabled and a coroutine renders it by hand after each frame; the first
 * transmitter to get there each frame fires the plugin's end-of-frame callback. OnDestroy clears
 * the handle on the driver side.
 */
using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;
using LanveVex;
using Debug = UnityEngine.Debug;

// MiddleVR
using MiddleVR;

/// Component managing the sending of render textures to MiddleVR
[AddComponentMenu("")] // Not available in the menu
public class MVRRenderTextureTransmitter : MonoBehaviour 
{   
    /// vrCamera associated to this script
    public vrCamera VRCamera
    {
        get { return m_VRCamera; }
        set 
        {
            m_VRCamera = value;
            if (m_VRCamera != null)
            {
                // Cached for OnGUI; -1 means no camera and suppresses the copy-camera event.
                m_VRCameraId = (int)m_VRCamera.GetId();
            }
            else
            {
                m_VRCameraId = -1;
            }
        }
    }
    
    /// vrRenderTexture associated to this script
    public vrRenderTexture VRRenderTexture
    {
        get { return m_VRRenderTexture; }
        set { m_VRRenderTexture = value; }
    }
    
    public RenderTexture CameraRenderTexture
    {
        get { return m_CameraRenderTexture; }
        set 
        {
            // Reassigning the same texture does nothing; a new one stops handoffs until
            // InvalidateRenderTexture re-arms them at the end of the frame.
            if (m_CameraRenderTexture != value)
            {
                m_CameraRenderTexture = value;
                m_SendRenderTextures = false;
                StartCoroutine(InvalidateRenderTexture());
            }
        }
    }
    
    public bool RenderToViewport
    {
        get { return m_RenderToViewport; }
        set { m_RenderToViewport = value; }
    }
    
    public bool DoEndOfFrameRendering
    {
        get { return m_DoEndOfFrameRendering; }
        set 
        { 
            if(m_DoEndOfFrameRendering != value)
            {
                m_DoEndOfFrameRendering = value;
 
                // Before Start, m_Camera is null; Start then applies the same rule, keeping the
                // camera enabled exactly when end-of-frame rendering is off.
                if (m_Camera != null)
                {
                    m_Camera.enabled = !m_DoEndOfFrameRendering;
                }
            }
        }
    }
    
    protected void Start()
    {
        m_Camera = GetComponent<Camera>();
        if (m_Camera == null)
        {
            MVRTools.Log(0, "[X] MVRRenderTextureTransmitter: No camera component found in '" + name + "'!");
            enabled = false;
            return;
        }
        // If we do end of frame rendering, don't let the camera render automatically
        m_Camera.enabled = !DoEndOfFrameRendering;
    }
    
    protected void Update()
    {
        // Every instance resets this shared flag in Update, and the first coroutine to reach the
        // end of the frame clears it. The end-of-frame callback therefore fires once per frame
        // across all transmitters.
        s_FirstEndOfFrame = true;

        // The running flag keeps a second coroutine from starting while one is still looping.
        if (DoEndOfFrameRendering && !m_EndOfFrameRenderingRunning)
        {
            StartCoroutine(EndOfFrameRender());
        }
    }
    
    protected void OnPreRender()
    {
        if(RenderToViewport)
        {
            // Make sure to render to the backbuffer
            m_Camera.targetTexture = null;
        }
        else
        {
            // Assigned only when it differs, so the same target is not set again each frame.
            if (m_Camera.targetTexture != m_CameraRenderTexture)
            {
                m_Camera.targetTexture = m_CameraRenderTexture;
            }
        }
    }
    
    protected void OnRenderImage(RenderTexture iSource, RenderTexture iDestination)
    {
        Graphics.Blit(iSource, iDestination);

        // In RenderToViewport mode, also copy the image into the render texture
        if(RenderToViewport && m_CameraRenderTexture != null)
        {
            Graphics.Blit(iSource, m_CameraRenderTexture);
        }
    }

        protected void OnGUI()
    {
        if (m_CameraRenderTexture != null)
        {
            // A texture that is not yet created is created here and handed to the driver in the
            // same call.
            if (!m_CameraRenderTexture.IsCreated())
            {
                m_CameraRenderTexture.Create();
                m_SendRenderTextures = true;
            }
            
            if (m_SendRenderTextures)
            {
                SendEyesRenderTexturesToDriver();
            }
        }

        // The copy-camera event is issued only in player builds, once per repaint, and only when a
        // vrCamera is set.
        if (!Application.isEditor)
        {
            if (Event.current.type == EventType.Repaint)
            {
                if (m_VRCameraId != -1)
                {
                    System.IntPtr lCopyCameraCallback = MiddleVR_Get_CopyCamera_Callback();
                    GL.IssuePluginEvent(lCopyCameraCallback, m_VRCameraId);
                }
            }
        }
    }

    /// <summary>
    /// Clears the driver's handle for the active renderer so it no longer refers to this texture;
    /// for the three listed renderers m_VRRenderTexture must be set.
    /// </summary>
    protected void OnDestroy()
    {
        vrDisplayManager lVRDisplayMgr = QuaviTra.VRDisplayMgr;
        if(lVRDisplayMgr != null)
        {
            VRGraphicsRenderer lRenderer = (VRGraphicsRenderer)lVRDisplayMgr.GetGraphicsRenderer();
            switch(lRenderer)
            {
                case VRGraphicsRenderer.VRDM_GRAPHICS_RENDERER_OPENGL:
                    m_VRRenderTexture.SetOpenGLTextureId(0);
                    break;
                case VRGraphicsRenderer.VRDM_GRAPHICS_RENDERER_DIRECT3D9:
                    m_VRRenderTexture.SetIDirect3DBaseTexture9(System.IntPtr.Zero);
                    break;
                case VRGraphicsRenderer.VRDM_GRAPHICS_RENDERER_DIRECT3D11:
                    m_VRRenderTexture.SetID3D11Resource(System.IntPtr.Zero);
                    break;
                default:
                    break;
            }
        }
    }
    
    // -----
    private void SendEyesRenderTexturesToDriver()
    {
        
        if(m_CameraRenderTexture == null)
        {
            return;
        }

        System.IntPtr lRenderTextureHandle = m_CameraRenderTexture.GetNativeTexturePtr();
        
        bool lSuccess = false;
        vrDisplayManager lVRDisplayMgr = QuaviTra.VRDisplayMgr;
        if(lVRDisplayMgr != null)
        {
            VRGraphicsRenderer lRenderer = (VRGraphicsRenderer)lVRDisplayMgr.GetGraphicsRenderer();
            switch(lRenderer)
            {
                case VRGraphicsRenderer.VRDM_GRAPHICS_RENDERER_OPENGL:
                    // On OpenGL the native pointer holds the texture name, which is passed on as
                    // an unsigned id.
                    m_VRRenderTexture.SetOpenGLTextureId((uint)(int)lRenderTextureHandle);
                    lSuccess = true;
                    m_SendRenderTextures = false;
                    break;
                case VRGraphicsRenderer.VRDM_GRAPHICS_RENDERER_DIRECT3D9:
                    m_VRRenderTexture.SetIDirect3DBaseTexture9(lRenderTextureHandle);
                    lSuccess = true;
                    m_SendRenderTextures = false;
                    break;
                case VRGraphicsRenderer.VRDM_GRAPHICS_RENDERER_DIRECT3D11:
                    m_VRRenderTexture.SetID3D11Resource(lRenderTextureHandle);
                    lSuccess = true;
                    m_SendRenderTextures = false;
                    break;
                default:
                    break;
            }
        }
        // A missing display manager or an unknown renderer leaves the flag set, so OnGUI retries
        // the handoff on its next call.
        m_SendRenderTextures = !lSuccess;
    }
    
    private IEnumerator EndOfFrameRender()
    {
        m_EndOfFrameRenderingRunning = true;
        while (DoEndOfFrameRendering)
        {
            // Resumes after the frame's rendering, before the frame is shown.
            yield return new WaitForEndOfFrame();

            if (s_FirstEndOfFrame)
            {
                s_FirstEndOfFrame = false;
                System.IntPtr lEndOfFrameCallback = MiddleVR_Get_CallEndOfFrame_Callback();
                GL.IssuePluginEvent(lEndOfFrameCallback, 0);
            
                MVRTools.FlushUnityRenderEvent(m_CameraRenderTexture);
            }

            // MVRNodesMapper instance:
            MVRNodesMapper lMapper = MVRNodesMapper.GetInstance();

            // Node transforms are synced both ways before the manual Render, so the camera draws
            // from the latest poses.
            lMapper.UpdateNodesUnityToMiddleVR();
            lMapper.UpdateNodesMiddleVRToUnity(false);

            m_Camera.Render();
        }
        // Cleared when the loop exits, so Update can start a new coroutine if end-of-frame
        // rendering is turned on again.
        m_EndOfFrameRenderingRunning = false;
    }
    
    private IEnumerator InvalidateRenderTexture()
    {
        // Waits until the frame ends before re-arming the handoff for the new texture.
        yield return new WaitForEndOfFrame();
        m_SendRenderTextures = true;
    }
    
    #region Imports from PluginInterface

    [DllImport("MiddleVR_UnityRendering")]
    private static extern System.IntPtr MiddleVR_Get_CallEndOfFrame_Callback();
    [DllImport("MiddleVR_UnityRendering")]
    private static extern System.IntPtr MiddleVR_Get_CopyCamera_Callback();

    #endregion

    // vrCamera associated to this script
    private vrCamera m_VRCamera = null;
    private int m_VRCameraId = -1;
    
    // vrRenderTexture to use
    private vrRenderTexture m_VRRenderTexture = null;

    // True if the render textures must be sent to the driver
    private bool m_SendRenderTextures = false;

    // Camera associated with this transmitter
    private Camera m_Camera = null;
    
    // Various settings that can be set from a MonoBehaviour
    private bool m_RenderToViewport = false;
    private RenderTexture m_CameraRenderTexture = null;
    private bool m_DoEndOfFrameRendering = false;
    
    /// <summary>
    /// True while EndOfFrameRender is looping.
    /// </summary>
    private bool m_EndOfFrameRenderingRunning = false;
    
    /// <summary>
    /// Static, so it is shared by every transmitter.
    /// </summary>
    private static bool s_FirstEndOfFrame = true;
}
