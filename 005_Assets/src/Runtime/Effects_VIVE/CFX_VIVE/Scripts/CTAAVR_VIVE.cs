/*
 * Applies temporal anti-aliasing to a stereo camera by blending each rendered frame with the
 * previous result, with an optional adaptive sharpening pass run first. Each frame, OnPreCull
 * offsets the chosen eye's projection by a sub-pixel amount taken from a 16-step table, and
 * OnRenderImage feeds the frame, an accumulated history and the velocity buffer of the required
 * CTAAVR_Velocity_OPENVR component into the shaders. Two history textures trade roles every frame,
 * and the inspector values are copied into private fields before each use.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Jalmevio Effects/CTAAVR_VIVE")]
[RequireComponent(typeof(Camera))]
[RequireComponent(typeof(CTAAVR_Velocity_OPENVR))]
public class CTAAVR_VIVE : MonoBehaviour
{
    public bool CTAA_Enabled = true;

    [Header("CTAA Settings")]
    [Tooltip("Bias edges during Anti-Aliasing")]
    [Range(1.0f, 4.0f)]
    public float TemporalEdgePower = 2.0f;
    [Space(5)]
    [Tooltip("Adjust Camera Jitter Size, Higher Provides Better Anti-Aliasing but less Sharp")]
    [Range(0.0f, 0.5f)]
    public float TemporalJitterScale = 0.25f;
    /// <summary>
    /// Holds a copy of TemporalEdgePower, made in UpdateParameters, and is sent as the y component
    /// of _ControlParams.
    /// </summary>
    private float TemporalJitter = 3.0f;
    private float TemporalJitterScaled = 0.25f;
    [Tooltip("Enable to Apply Adaptive Sharpening Filter, small performance hit")]
    [Space(5)]
    public bool SharpnessEnabled = true;
    [Range(0.0f, 1.0f)]
    [Space(5)]
    public float AdaptiveSharpness = 0.33f;
    /// <summary>
    /// Both sharpening values are rebuilt from AdaptiveSharpness in UpdateParameters on every
    /// rendered frame, so these initial values only last until the first frame.
    /// </summary>
    private float AdaptiveSharpnessAdjusted = 1.0f;
    private float AdaptiveSharpnessLimit = 0.005f;

    /// <summary>
    /// Paired with JitterY by indexCount, which cycles through all 16 entries and then repeats.
    /// </summary>
    private float[] JitterX = new float[16] {0.5f,-0.25f,0.75f,-0.125f,0.625f,0.575f,-0.875f,0.0625f,-0.3f,0.75f,-0.25f,-0.625f,0.325f,0.975f,-0.075f,0.625f};
    private float[] JitterY = new float[16] {0.33f,-0.66f,0.51f,0.44f,-0.77f,0.12f,-0.55f,0.88f,-0.83f,0.14f,0.71f,-0.34f,0.87f,-0.12f,0.75f,0.08f};

    [Space(5)]
    public Camera.StereoscopicEye VRCameraEYE;

    // Internal
    private int vrPassType;
    private RenderTexture rtAccumulated;
    private CTAAVR_Velocity_OPENVR motionTracking;
    private Material m_Material;
    private Material m_MaterialB;
    private RenderTexture rtHistory;
    private RenderTexture rtCurrentV;
    private RenderTexture rtBuffer;
    /// <summary>
    /// Set on enable so the first frame after it copies the current image into rtHistory before any
    /// blending.
    /// </summary>
    private bool HistoryNeededReload = false;
    /// <summary>
    /// Flips after every OnRenderImage, so the roles of rtHistory and rtAccumulated as read and
    /// written targets alternate each frame.
    /// </summary>
    private bool singlePass = false;
    private int indexCount = 0;

    private void CreateMaterials()
    {
        if (m_Material == null)
        {
            m_Material = CreateMaterial("Hidden/CTAAVR_VIVE");
        }
            
        if (m_MaterialB == null)
        {
            m_MaterialB = CreateMaterial("Hidden/AdaptiveEnhanceVR_VIVE");
        }
    }

    private void JitterProjection()
    {
        Camera cam = GetComponent<Camera>();
        // Resetting first makes the offset apply to the unjittered matrix; otherwise each frame's
        // offset would add onto the previous frame's.
        GetComponent<Camera>().ResetStereoProjectionMatrices();
        Matrix4x4 M = cam.GetStereoProjectionMatrix(VRCameraEYE);
        float xJ = JitterX[indexCount] * TemporalJitterScaled;
        float yJ = JitterY[indexCount] * TemporalJitterScaled;
        // jitter here
        M.m02 += (2.0f * xJ - 1.0f) / GetComponent<Camera>().pixelRect.width;
        M.m12 += (2.0f * yJ - 1.0f) / GetComponent<Camera>().pixelRect.height;
        // Advances to the next table entry, wrapping from 15 back to 0.
        indexCount++;
        indexCount %= 16;
        cam.SetStereoProjectionMatrix(VRCameraEYE,M);
    }

    private void OnPreCull()
    {
        // Runs before culling each frame, so the frame renders with the jittered projection.
        JitterProjection();
    }

    private void Awake()
    {
        motionTracking = GetComponent<CTAAVR_Velocity_OPENVR>();
    }

    private void OnEnable()
    {
        HistoryNeededReload = true;
        // Restarts the ping-pong on the side that reads rtHistory, which the reload has just
        // filled.
        singlePass = true;
        CreateMaterials();
        Camera camera = GetComponent<Camera>();
        // Only Forward picks 1; every other rendering path, deferred included, gives 0, which is
        // passed to the shader as _RenderPath.
        if (camera.actualRenderingPath == RenderingPath.Forward)
        {
            vrPassType = 1;
        }
        else
        {
            vrPassType = 0;
        }
    }

    private void Start()
    {
        CreateMaterials();
        Camera cam = GetComponent<Camera>();
        if (cam.actualRenderingPath == RenderingPath.Forward)
        {
            vrPassType = 1;
        }
        else
        {
            vrPassType = 0;
        }
        // Requests a camera depth texture.
        cam.depthTextureMode = DepthTextureMode.Depth;

        UpdateParameters();
        // When the camera renders Forward, this switches it to VertexLit for half a second and
        // then back to Forward; on other paths it only waits.
        StartCoroutine(RefreshRenderPath());
    }

    private IEnumerator RefreshRenderPath()
    {
        Camera cam = gameObject.GetComponent<Camera>();
        if (cam.actualRenderingPath == RenderingPath.Forward)
        {
            cam.renderingPath = RenderingPath.VertexLit;
            yield return new WaitForSeconds(0.5f);
            cam.renderingPath = RenderingPath.Forward;
        }

        yield return new WaitForSeconds(0.1f);
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Inspector values are reread each frame so changes take effect during play.
        UpdateParameters();
        CreateMaterials();

        // We are going to keep everything the same size and format as the source.

        if (rtAccumulated == null || rtAccumulated.width != source.width || rtAccumulated.height != source.height)
        {
            // Each target is rebuilt only when missing or when the source size changes, and keeps
            // the source format.
            DestroyImmediate(rtAccumulated);
            rtAccumulated = new RenderTexture(source.width, source.height, 0, source.format);
            rtAccumulated.hideFlags = HideFlags.HideAndDontSave;
            rtAccumulated.filterMode = FilterMode.Bilinear;
            rtAccumulated.wrapMode = TextureWrapMode.Repeat;
        }

        if (rtHistory == null || rtHistory.width != source.width || rtHistory.height != source.height)
        {
            DestroyImmediate(rtHistory);
            rtHistory = new RenderTexture(source.width, source.height, 0, source.format);
            rtHistory.hideFlags = HideFlags.HideAndDontSave;
            rtHistory.filterMode = FilterMode.Bilinear;
            rtHistory.wrapMode = TextureWrapMode.Repeat;
        }

        if (rtCurrentV == null || rtCurrentV.width != source.width || rtCurrentV.height != source.height)
        {
            DestroyImmediate(rtCurrentV);
            rtCurrentV = new RenderTexture(source.width, source.height, 0, source.format);
            rtCurrentV.hideFlags = HideFlags.HideAndDontSave;
            rtCurrentV.filterMode = FilterMode.Point;
            rtCurrentV.wrapMode = TextureWrapMode.Repeat;
        }

        if (rtBuffer == null || rtBuffer.width != source.width || rtBuffer.height != source.height)
        {
            DestroyImmediate(rtBuffer);
            rtBuffer = new RenderTexture(source.width, source.height, 0, source.format);
            rtBuffer.hideFlags = HideFlags.HideAndDontSave;
            rtBuffer.filterMode = FilterMode.Point;
            rtBuffer.wrapMode = TextureWrapMode.Clamp;
        }


        // Runs before the blends, whose velocityBuffer is bound as _Motion0.
        motionTracking.RenderVel();
        if (CTAA_Enabled)
        {
            if (SharpnessEnabled)
            {
                // These step sizes come from the screen size, not from the source texture size.
                m_MaterialB.SetFloat("_DELTAXp", 1.0f / Screen.width);
                m_MaterialB.SetFloat("_DELTAYp", 1.0f / Screen.height);
                m_MaterialB.SetFloat("_Strength", AdaptiveSharpnessAdjusted);
                m_MaterialB.SetFloat("_DELTAMAXC", AdaptiveSharpnessLimit);

                // Sharpened output goes to rtBuffer, which then replaces source as input for the
                // temporal pass.
                Graphics.Blit(source, rtBuffer, m_MaterialB, 1);
                m_Material.SetFloat("_RenderPath", vrPassType);

                if (HistoryNeededReload == true)
                {
                    Graphics.Blit(rtBuffer, rtHistory);
                    HistoryNeededReload = false;
                }

                m_Material.SetTexture("_Motion0", motionTracking.velocityBuffer);
                float m_CTAATemporalEdgePower = TemporalJitter;
                m_Material.SetVector("_ControlParams", new Vector4(0.0f, m_CTAATemporalEdgePower, 0.0f, 0.0f));
                // The two branches swap texture roles: this frame blends rtHistory into
                // rtAccumulated, the next blends rtAccumulated into rtHistory, so each reads what
                // the other wrote last.
                if (singlePass)
                {
                    m_Material.SetTexture("_Accum", rtHistory);
                    Graphics.Blit(rtBuffer, rtAccumulated, m_Material);
                    Graphics.Blit(rtAccumulated, destination);
                }
                else
                {
                    m_Material.SetTexture("_Accum", rtAccumulated);
                    Graphics.Blit(rtBuffer, rtHistory, m_Material);
                    Graphics.Blit(rtHistory, destination);
                }
            }
            else
            {

                m_Material.SetFloat("_RenderPath", vrPassType);

                // Same flow as above without sharpening, reading source directly.
                if (HistoryNeededReload == true)
                {
                    Graphics.Blit(source, rtHistory);
                    HistoryNeededReload = false;
                }

                m_Material.SetTexture("_Motion0", motionTracking.velocityBuffer);
                float m_CTAATemporalEdgePower = TemporalJitter;
                m_Material.SetVector("_ControlParams", new Vector4(0.0f, m_CTAATemporalEdgePower, 0.0f, 0.0f));
                if (singlePass)
                {
                    m_Material.SetTexture("_Accum", rtHistory);
                    Graphics.Blit(source, rtAccumulated, m_Material);
                    Graphics.Blit(rtAccumulated, destination);
                }
                else
                {
                    m_Material.SetTexture("_Accum", rtAccumulated);
                    Graphics.Blit(source, rtHistory, m_Material);
                    Graphics.Blit(rtHistory, destination);
                }
            }

        }
        else
        {
            // With CTAA off, the image passes through unchanged, but the velocity pass and the
            // singlePass toggle still run.
            Graphics.Blit(source, destination);
        }

        singlePass = !singlePass;
    }


    private static Material CreateMaterial(string shaderName)
    {
        // Returns null for a null or empty name; otherwise the shader is looked up by name and the
        // material is hidden and not saved.
        if (string.IsNullOrEmpty(shaderName))
            return null;
        else
            return new Material(Shader.Find(shaderName)) { hideFlags = HideFlags.HideAndDontSave };
    }

    private void UpdateParameters()
    {
        TemporalJitter = TemporalEdgePower;
        TemporalJitterScaled = TemporalJitterScale;
        // Maps AdaptiveSharpness from 0 to 1 linearly, for example 0.33 gives a strength of 0.2 +
        // 1.3 × 0.33 = 0.629 and a limit of 0.005 + 0.003 × 0.33 = 0.00599.
        AdaptiveSharpnessAdjusted = Mathf.Lerp(0.2f, 1.5f, AdaptiveSharpness);
        AdaptiveSharpnessLimit = Mathf.Lerp(0.005f, 0.008f, AdaptiveSharpness);
    }

    private static void DestroyMaterial(Material mat)
    {
        if (mat != null)
        {
            DestroyImmediate(mat);
            mat = null;
        }
    }

    private void OnDisable()
    {
        // Frees every render target and both materials; OnRenderImage and CreateMaterials recreate
        // them when rendering resumes.
        DestroyImmediate(rtHistory);
        rtHistory = null;
        DestroyImmediate(rtAccumulated);
        rtAccumulated = null;
        DestroyImmediate(rtCurrentV);
        rtCurrentV = null;
        DestroyImmediate(rtBuffer);
        rtBuffer = null;
        DestroyMaterial(m_Material);
        DestroyMaterial(m_MaterialB);

    }
}
