/*
 * Renders a depth shadow map from an orthographic camera into four cascades packed as quadrants of
 * one square Shadowmap texture. It publishes the view-projection matrix, cascade scales, biases,
 * cascade blend terms and 3x3 PCF terms as global shader values. Update calls UpdateShadow every
 * RenderEveryNFrame frames, and UpdateShadow first clears the texture and then renders each
 * cascade into its own quadrant. The GameObject must carry a Camera, and the texture is destroyed
 * on disable.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CascadedPCFShadow : MonoBehaviour
{
    public bool UsePositionAsTarget;
    public bool Use16Bit;
    public LayerMask CullingMask = -1;
    public int RenderEveryNFrame = 1;
    public int RenderTextureSize = 4096;
    public Shader RenderDepthmap;
    public float CascadeMinSize = 8;

    [Range(1.1f, 8)]
    public float CascadeMul = 2.4f;

    [Range(1.1f, 8)]
    public float CascadeMul2 = 2.8f;

    [Range(1.1f, 8)]
    public float CascadeMul3 = 3.2f;

    [Range(0.001f, 1)]
    public float CascadeOverlap = 0.6f;

    [Range(0, 0.1f)]
    public float NormalBiasWS = 0.01f;

    [Range(0, 1)]
    public float NormalBias = 0.01f;

    [Range(0, 1)]
    public float AcneHide = 0.3f;

    [Range(0, 0.1f)]
    public float AcneHideShift = 0.03f;

    private RenderTexture shadowMapRT = null;
    private Vector4[] cascadeUVOffsets = new Vector4[4];

    public void UpdateShadow()
    {
        int depth = Use16Bit ? 16 : 24;
        int num2 = RenderTextureSize;
        // The texture is rebuilt when its width or depth bits change; it is square, so checking
        // the width covers the height too.
        if (shadowMapRT == null || shadowMapRT.width != num2 || shadowMapRT.depth != depth)
        {
            if (shadowMapRT != null)
            {
                DestroyImmediate(shadowMapRT);
                shadowMapRT = null;
            }
            shadowMapRT = new RenderTexture(num2, num2, depth, RenderTextureFormat.Shadowmap, RenderTextureReadWrite.Linear);
        }
        if (shadowMapRT)
        {
            shadowMapRT.name = "_shadowMapRT";
            shadowMapRT.hideFlags = HideFlags.HideAndDontSave;
            shadowMapRT.filterMode = FilterMode.Bilinear;
            shadowMapRT.wrapMode = TextureWrapMode.Clamp;
            shadowMapRT.antiAliasing = 1;
            shadowMapRT.Create();
            shadowMapRT.SetGlobalShaderProperty("_CascadedPCFShadowRT");
            Camera component = GetComponent<Camera>();
            component.targetTexture = shadowMapRT;
            component.pixelRect = new Rect(0, 0, shadowMapRT.width, shadowMapRT.height);
            // A clear-only pass: with cullingMask 0 and the "DO_NOT_RENDER" tag nothing is drawn,
            // but the depth of the whole texture is cleared before the quadrants are filled.
            component.clearFlags = CameraClearFlags.Depth;
            component.cullingMask = 0;
            component.RenderWithShader(RenderDepthmap, "DO_NOT_RENDER");
            component.clearFlags = CameraClearFlags.Nothing;
            component.cullingMask = CullingMask;
            component.aspect = 1f;
            // Cumulative scale per cascade. With the defaults this is 1, 2.4, 6.72 and 21.504,
            // which gives orthographic half-sizes of 8, 19.2, 53.76 and about 172 for
            // CascadeMinSize 8.
            Vector4 vector = new Vector4(1, CascadeMul, CascadeMul * CascadeMul2, CascadeMul * CascadeMul2 * CascadeMul3);
            component.orthographicSize = CascadeMinSize;
            component.orthographic = true;
            Vector3 position = transform.position;
            if (UsePositionAsTarget)
            {
                var n = 20f;
                // Moves the camera back by twice the largest half-size plus the near distance.
                // With the defaults that is 21.504·8·2+20 = 364.064, so far = 728.128 and the
                // camera sits centred on its original position.
                float newM = vector.w * CascadeMinSize * 2f + n;
                transform.position = position - transform.forward * newM;
                component.nearClipPlane = n;
                component.farClipPlane = newM * 2f;
            }
            // Captured while the half-size is still CascadeMinSize, so the matrix describes
            // cascade 0; the shader gets the other cascades through the sizes vectors below.
            Shader.SetGlobalMatrix("_CascadedPCFShadowMat", (component.projectionMatrix * component.worldToCameraMatrix).transpose);
            // For a 4096 texture this factor is 1 − 10/4096 ≈ 0.99756.
            float newVector = 1f - 10f / shadowMapRT.width;
            Shader.SetGlobalVector("_CascadedPCFShadowSizes", vector * newVector);
            Shader.SetGlobalVector("_CascadedPCFShadowSizesInv", new Vector4(1 / vector.x, 1 / vector.y, 1 / vector.z, 1 / vector.w));
            for (int i = 0; i < 4; i++)
            {
                // Each cascade gets a half-by-half quadrant: 0 at the origin, 1 offset in y, 2
                // offset in x, and 3 offset in both.
                int num4 = num2 / 2;
                Vector2Int newvec = Vector2Int.zero;
                if (i == 1)
                    newvec = new Vector2Int(0, num2 / 2);
                if (i == 2)
                    newvec = new Vector2Int(num2 / 2, 0);
                if (i == 3)
                    newvec = new Vector2Int(num2 / 2, num2 / 2);
                component.pixelRect = new Rect(newvec.x, newvec.y, num4, num4);
                component.orthographicSize = CascadeMinSize * vector[i];
                // The quadrant origin in UV space is 0 or 0.5 on each axis, passed to the shader
                // as _CascadeUVOffset.
                cascadeUVOffsets[i] = new Vector4((float)newvec.x / shadowMapRT.width, (float)newvec.y / shadowMapRT.height, 0, 0);
                // The bias grows with cascade size; with the defaults cascade 0 gets 0.01 +
                // 0.01·8·1/100 = 0.0108. It is a global that is set before each render, so each
                // pass sees its own value.
                Shader.SetGlobalFloat("_CascadedPCFShadowBias", NormalBiasWS + NormalBias * CascadeMinSize * vector[i] / 100);
                component.renderingPath = RenderingPath.Forward;
                component.targetTexture = shadowMapRT;
                component.RenderWithShader(RenderDepthmap, "RenderType");
            }
            component.targetTexture = null;
            // Restores the position saved before the camera was moved back.
            if (UsePositionAsTarget)
                transform.position = position;
            Vector3 normalized = transform.forward.normalized;
            Shader.SetGlobalVector("_CascadedPCFShadowDir", new Vector4(normalized.x, normalized.y, normalized.z));
            // The 1e-6 keeps the reciprocal finite when AcneHide is 0.
            Shader.SetGlobalVector("_CascadedPCFShadowAcneHide", new Vector4(AcneHideShift, 1f / (AcneHide + 1e-06f), 0, 0));
            float newVector2 = 1f / CascadeOverlap;
            // With CascadeOverlap 0.6 the multiplier is about 1.667; y divides it by (2.4 − 1),
            // giving about −1.19 with the defaults.
            Shader.SetGlobalVector("_CascadedPCFOverlapMul", new Vector4(-newVector2, -newVector2 / (vector.y - 1f), -(newVector2 / (vector.z / vector.y - 1f)) / vector.y, 1f));
            Shader.SetGlobalVector("_CascadedPCFOverlapAdd", new Vector4(-1, -1 * vector.y, -1 * vector.z, 10000));
            float num5 = 1f / shadowMapRT.width;
            float num6 = 1f / shadowMapRT.height;
            Shader.SetGlobalVector("g_vShadow3x3PCFTerms0", new Vector4(0.074906364f, 0.123595506f, 0.2059925f, 0f));
            // Texel size in both signs, used as sample offsets by the PCF terms.
            Shader.SetGlobalVector("g_vShadow3x3PCFTerms1", new Vector4(num5, num6, -num5, -num6));
            Shader.SetGlobalVector("g_vShadow3x3PCFTerms2", new Vector4(num5, num6, 0, 0));
            Shader.SetGlobalVector("g_vShadow3x3PCFTerms3", new Vector4(-num5, -num6, 0, 0));
            Shader.SetGlobalVectorArray("_CascadeUVOffset", cascadeUVOffsets);
        }
    }

    /// <summary>
    /// Frees the render texture whenever the component is disabled.
    /// </summary>
    private void OnDisable()
    {
        CleanUp();
    }

    public void CleanUp()
    {
        if (shadowMapRT != null)
        {
            DestroyImmediate(shadowMapRT);
            shadowMapRT = null;
        }
    }

    public void Update()
    {
        // A value of 0 disables rendering and also avoids a modulo by zero; 1 renders every frame.
        if (RenderEveryNFrame != 0 && Time.frameCount % RenderEveryNFrame == 0)
            UpdateShadow();
    }
}
