/*
 * Turns the parent camera into an orthographic compositing pass that redraws each eye's image
 * through a distortion mesh. Start hands the driver to the two child eye cameras and reduces the
 * parent camera to a depth-only clear at the higher eye depth. Update disables the component if
 * the driver is not initialized. Otherwise it lazily builds a black texture and, once, caches
 * per-eye UV scale and offset and builds each eye's mesh. OnRenderImage copies the source, covers
 * the eye area with black, then distorts each eye in the driver's EyeRenderOrder.
 */
using System.Runtime.InteropServices;

using UnityEngine;

using LanveVex;

using MiddleVR;

[AddComponentMenu("")] // Not available in the menu

public class VRRiftDK2CameraManager : MonoBehaviour
{
    private const float ViewportHeightOffset = 1f;
   
    private vrObject m_OculusDK2Driver;
    private Texture2D m_BlackTex;
    private Rect m_BlackRect;
    private Material m_DistortionMaterial;
    private VRRiftDK2Camera[] m_cameras;

    private uint m_EyesNb;
    private Vector2 m_ViewportOffset;

    /// <summary>
    /// Indexed by eye: element 0 is the UV scale and element 1 the UV offset; null until the first
    /// Update fills it.
    /// </summary>
    private Vector2[][] m_EyesUVScaleOffset;

    protected void Start()
    {
       InitRenderPlugin();
       
       m_OculusDK2Driver = QuaviTra.VRKernel.GetObject("OculusRiftDK2 Tracker Driver");
       m_DistortionMaterial = Resources.Load("VRRiftDK2DistortionMesh", typeof(Material)) as Material;
       if(m_DistortionMaterial == null)
           MVRTools.Log(2, "[X] VRRiftDK2CameraManager: Could not find VRRiftDK2DistortionMesh in resources.");
       
       // Requires at least two VRRiftDK2Camera children; index 0 is used as the left eye and index
       // 1 as the right throughout.
       m_cameras = transform.GetComponentsInChildren<VRRiftDK2Camera>();
       m_cameras[0]._SetOculusDK2Driver(m_OculusDK2Driver);
       m_cameras[1]._SetOculusDK2Driver(m_OculusDK2Driver);

       
       Camera lCamera = GetComponent<Camera>();
       Camera lLeftCamera = m_cameras[0].GetComponent<Camera>();
       Camera lRightCamera = m_cameras[1].GetComponent<Camera>();
       // Position of viewport
       lCamera.depth = Mathf.Max(lLeftCamera.depth, lRightCamera.depth);
       // A zero culling mask means this camera draws no scene objects; its visible output comes
       // from OnRenderImage.
       lCamera.cullingMask = 0;
       lCamera.eventMask = 0;
       lCamera.useOcclusionCulling = false;
       lCamera.backgroundColor = Color.black;
       lCamera.clearFlags = CameraClearFlags.Depth;
       lCamera.renderingPath = RenderingPath.Forward;
       lCamera.orthographic = true;
       
       // Converts the left eye's bottom-based y into a top-based offset: a left rect with y 0.25
       // and height 0.5 gives 1 - 0.25 - 0.5 = 0.25; x is the smaller of the two eye x values.
       m_ViewportOffset = new Vector2(Mathf.Min(lLeftCamera.rect.x, lRightCamera.rect.x),
          ViewportHeightOffset - lLeftCamera.rect.y - lLeftCamera.rect.height);

    }
    
    protected void Update()
    {
        vrProperty lInitProp = m_OculusDK2Driver.GetProperty("IsInitialized");
        if ((lInitProp == null) || (!lInitProp.GetBool()))
        {
            MVRTools.Log(2, "[X] VRRiftDK2CameraManager: OculusDK2Driver not initialized.");
            enabled = false;
            return;
        }

        if(QuaviTra.VRKernel.GetFrame() > 0)
        {
            if (m_BlackTex == null)
           {
               Camera lCamera = (Camera)m_cameras[0].GetComponent<Camera>();
               // Spans twice the left eye's width from its origin, one pixel up: a left rect (0,
               // 0, 0.5, 1) on 1920x1080 gives (0, 1, 1920, 1080) in pixels.
               m_BlackRect = new Rect(lCamera.rect.x * Screen.width,
                   lCamera.rect.y * Screen.height + 1,
                   lCamera.rect.width * 2.0f * Screen.width,
                   lCamera.rect.height * Screen.height);
               m_BlackTex = new Texture2D(1, 1);
               m_BlackTex.SetPixel(0, 0, Color.black);
               m_BlackTex.Apply();
           }
        }

        if (m_EyesUVScaleOffset == null)
        {
           m_EyesNb = m_OculusDK2Driver.GetProperty("EyeRenderOrder").GetArraySize();
           m_EyesUVScaleOffset = new Vector2[m_EyesNb][];

          for (uint i = 0; i < m_EyesNb; ++i)
          {
             string lDistProcStrPrefix;
             // Index 0 reads the Left properties and every other index the Right ones.
             if (i == 0)
             {
                lDistProcStrPrefix = "Left";
             }
             else
             {
                lDistProcStrPrefix = "Right";
             }

             m_EyesUVScaleOffset[i] = new Vector2[2];

             vrVec2 lUVScaleInVVR = m_OculusDK2Driver.GetProperty(lDistProcStrPrefix + "EyeToSourceUVScale").GetVec2();
             m_EyesUVScaleOffset[i][0] = new Vector2(lUVScaleInVVR.x(), lUVScaleInVVR.y());

             vrVec2 lUVOffsetInVVR = m_OculusDK2Driver.GetProperty(lDistProcStrPrefix + "EyeToSourceUVOffset").GetVec2();
             m_EyesUVScaleOffset[i][1] = new Vector2(lUVOffsetInVVR.x(), lUVOffsetInVVR.y());

             bool lRightEye = (i == 1);
             // Each eye's mesh is built only on its first request, since GenerateDistortionMesh
             // returns early once a mesh exists.
             m_cameras[i].UpdateDistortionMesh(lRightEye);
          }
        }
    }

    protected void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Clear the backbuffer otherwise Unity is really slow
        RenderTexture.active = destination;
        GL.Clear(false, true, Color.black);

        Graphics.Blit(source, destination);
        
        vrProperty initProp = m_OculusDK2Driver.GetProperty("IsInitialized");
        if ((initProp != null) && (initProp.GetBool()))
        {
           if(QuaviTra.VRKernel.GetFrame() > 0)
           {
               if(m_BlackTex != null)
               {
                    GL.PushMatrix();
                    GL.LoadPixelMatrix();
                    // LoadPixelMatrix lets m_BlackRect be given in screen pixels; the black covers
                    // the undistorted copy before the meshes are drawn over it.
                    Graphics.DrawTexture(m_BlackRect, m_BlackTex, 0, 0, 0, 0);
                    GL.PopMatrix();
               }
           }

           int lScreenOrder;
           for (uint i = 0; i < m_EyesNb; ++i)
           {
              // The i-th entry names which eye (0 or 1) is drawn i-th, so the driver decides the
              // draw order.
              lScreenOrder = m_OculusDK2Driver.GetProperty("EyeRenderOrder").GetInt(i);
              DistortEye(lScreenOrder, source);
           }
        }
    }

    /// <summary>
    /// Draws one eye: binds the full undistorted frame as the material texture and limits the
    /// viewport to that eye camera's pixel rect. It then loads the cached UV scale and offset and
    /// the driver's start and end eye rotation matrices, and draws the eye mesh once per material
    /// pass.
    /// </summary>
    private void DistortEye(int eyeID, RenderTexture undistorted)
    {
        m_DistortionMaterial.mainTexture = undistorted;

        Camera lCamera = (Camera)m_cameras[eyeID].GetComponent<Camera>();
        // Viewport in pixels, e.g. a right rect (0.5, 0, 0.5, 1) on 1920x1080 gives (960, 0, 960,
        // 1080).
        GL.Viewport(new Rect(lCamera.rect.x * Screen.width,
            lCamera.rect.y * Screen.height,
            lCamera.rect.width * Screen.width,
            lCamera.rect.height * Screen.height));
        
        GL.PushMatrix();
        // In order to set the mvp matrix to an identity matrix 
        // unity expects near=0.0f and far=1.0f
        GL.LoadOrtho();
        
        string lProcStrPrefix;
        if (eyeID == 0)
        {
            lProcStrPrefix = "Left";
        }
        else
        {
            lProcStrPrefix = "Right";
        }
        // Read on every call, so each frame uses the driver's current rotations, converted by
        // MVRTools.RawToUnity.
        Matrix4x4 lStartTimeWarpTrans = MVRTools.RawToUnity(m_OculusDK2Driver.GetProperty(lProcStrPrefix + "EyeRotationStart").GetMatrix());
        Matrix4x4 lEndTimeWarpTrans = MVRTools.RawToUnity(m_OculusDK2Driver.GetProperty(lProcStrPrefix + "EyeRotationEnd").GetMatrix());

        m_DistortionMaterial.SetVector("_ViewportOffset", m_ViewportOffset);
        m_DistortionMaterial.SetVector("_DMScale", m_EyesUVScaleOffset[eyeID][0]);
        m_DistortionMaterial.SetVector("_DMOffset", m_EyesUVScaleOffset[eyeID][1]);
        m_DistortionMaterial.SetMatrix("_TimeWarpStart", lStartTimeWarpTrans);
        m_DistortionMaterial.SetMatrix("_TimeWarpEnd", lEndTimeWarpTrans);
        
        for (int lPass = 0; lPass < m_DistortionMaterial.passCount; ++lPass)
        {
            // A pass that fails to set is logged and its draw skipped; the other passes still
            // draw.
            if (m_DistortionMaterial.SetPass(lPass))
            {
                m_cameras[eyeID].DrawDistortionMesh();
            }
            else
            {
                MVRTools.Log(2, "[X] VRRiftDK2CameraManager: Setting distortion material pass " + lPass + " failed.");
            }
        }
        GL.PopMatrix();
    }

    #region Imports from PluginInterface

    [DllImport("MiddleVR_UnityRendering")]
    private static extern void InitRenderPlugin();

    #endregion
}
