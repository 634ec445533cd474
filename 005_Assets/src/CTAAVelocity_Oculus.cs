/*
 * Renders a per-pixel motion buffer for one eye of the attached camera after that camera renders.
 * OnPostRender saves the eye's stereo projection and resets the camera projections. It then makes
 * sure a material and a camera-sized RGFloat temporary texture exist, and draws camera motion as a
 * full-screen pass from the current and previous view-projection. Each active DynamicObjectTag
 * mesh is drawn over that using its current and previous local-to-world matrices. Finally it keeps
 * the view matrix for the next frame and puts the saved eye projection back.
 */
using UnityEngine;

public class CTAAVelocity_Oculus : MonoBehaviour
{
    const RenderTextureFormat k_RenderTextureFormatMotionVectors = RenderTextureFormat.RGFloat;

    /// <summary>
    /// Chooses which eye's stereo projection is saved and restored around the velocity pass.
    /// </summary>
    public Camera.StereoscopicEye VRCameraEYE;
    private Material velocityMaterial;
    /// <summary>
    /// Null until the first velocity pass runs; it holds only the previous view matrix, which is
    /// combined with the current projection when _PrevVP is set.
    /// </summary>
    private Matrix4x4? _previousViewProjection;
    [System.NonSerialized, HideInInspector]
    public RenderTexture velocityBuffer;
    private float _prevTimeScale;
    /// <summary>
    /// Gets the last non-zero time scale recorded before this pass, so a paused frame still reports
    /// the scale in use before the pause.
    /// </summary>
    public float PreviousTimeScale { get; private set; }
    private Camera _camera;

    private void Start()
    {
        _prevTimeScale = Time.timeScale;
    }

    void Awake()
    {
        _camera = GetComponent<Camera>();
    }

    void OnDisable()
    {
        if (velocityBuffer != null)
        {
            RenderTexture.ReleaseTemporary(velocityBuffer);
            velocityBuffer = null;
        }
    }

    /// <summary>
    /// Builds an off-center perspective matrix from near-plane extents. For example, left=-1,
    /// right=1, near=1 gives x=1 and a=0; a symmetric frustum leaves a and b at zero.
    /// </summary>
    Matrix4x4 CalculateFrustumMatrix(float left, float right, float bottom, float top, float zNear, float zFar)
    {
        float x = 2.0f * zNear / (right - left);
        float y = 2.0f * zNear / (top - bottom);
        float a = (right + left) / (right - left);
        float b = (top + bottom) / (top - bottom);
        float c = -(zFar + zNear) / (zFar - zNear);
        float d = -(2.0f * zFar * zNear) / (zFar - zNear);
        float e = -1.0f;
        var m = new Matrix4x4();
        m[0, 0] = x;  m[0, 1] = 0f; m[0, 2] = a;  m[0, 3] = 0f;
        m[1, 0] = 0f; m[1, 1] = y;  m[1, 2] = b;  m[1, 3] = 0f;
        m[2, 0] = 0f; m[2, 1] = 0f; m[2, 2] = c;  m[2, 3] = d;
        m[3, 0] = 0f; m[3, 1] = 0f; m[3, 2] = e;  m[3, 3] = 0f;
        return m;
    }

    void OnPostRender()
    {
        // Saved before the resets so it can be restored at the end; after the resets,
        // projectionMatrix below follows the camera's own settings.
        Matrix4x4 aOculusProjectionMatrix = _camera.GetStereoProjectionMatrix(VRCameraEYE);
        _camera.ResetProjectionMatrix();
        _camera.ResetStereoProjectionMatrices();

        // Find the velocity shader and create a material with it.
        CheckMaterial(ref velocityMaterial, Shader.Find("Hidden/CTAA_Velocity_Oculus_VR"));

        // Exit if there is no perspective camera, depth texture or velocity material.
        if (!_camera.orthographic && _camera.depthTextureMode != DepthTextureMode.None && velocityMaterial != null)
        {
            PreviousTimeScale = _prevTimeScale;
            // A zero time scale is not recorded, so going from 1 to 0 keeps 1 stored.
            _prevTimeScale = Time.timeScale == 0 ? _prevTimeScale : Time.timeScale;
            // Create a texture where objects will have their velocity rendered into
            int width = _camera.pixelWidth;
            int height = _camera.pixelHeight;
            IfMismatched(ref velocityBuffer, width, height, k_RenderTextureFormatMotionVectors, FilterMode.Point, 16);

            // Generate combined view/projection matrices for the current frame.
            Matrix4x4 P = _camera.projectionMatrix;
            Matrix4x4 V = _camera.worldToCameraMatrix;
            Matrix4x4 VP = P * V;

            // If no history matrix exists, use the current view.
            if (!_previousViewProjection.HasValue)
                _previousViewProjection = V;

            // Saved so later rendering does not keep drawing into the velocity buffer.
            RenderTexture tmp = RenderTexture.active;
            RenderTexture.active = velocityBuffer;

            // Clear the buffer.
            GL.Clear(true, true, Color.black);

            velocityMaterial.SetVector("_Corner", SetTestValue(_camera));
            velocityMaterial.SetMatrix("_CurrV", V);
            velocityMaterial.SetMatrix("_CurrVP", VP);

            // Uses the current projection with the previous view, so only view changes between
            // frames show up as camera motion.
            velocityMaterial.SetMatrix("_PrevVP", P * _previousViewProjection.Value);

            velocityMaterial.SetPass(0);
            DrawFullscreenTriangle();


            // setup per-object uniforms
            var objs = DynamicObjectTag.activeObjects;
            for (var i = 0; i != objs.Count; i++)
            {
                var item = objs[i];

                if (item == null || item.sleeping || item.mesh == null)
                    continue;

                // Set before SetPass so the chosen pass picks these values up; the mesh is drawn
                // with identity because the object transform reaches the shader through _CurrM and
                // _PrevM.
                velocityMaterial.SetMatrix("_CurrM", item.localToWorldCurr);
                velocityMaterial.SetMatrix("_PrevM", item.localToWorldPrev);

                // Pass 2 for skinned meshes and pass 1 for others; pass 0 is the full-screen
                // camera pass.
                velocityMaterial.SetPass(item.useSkinnedMesh ? 2 : 1);
                for (int j = 0; j != item.mesh.subMeshCount; j++)
                    Graphics.DrawMeshNow(item.mesh, Matrix4x4.identity, j);
            }

            // reset
            RenderTexture.active = tmp;

            // Backup the current view matrix for next frame.
            _previousViewProjection = V;

            _camera.SetStereoProjectionMatrix(VRCameraEYE, aOculusProjectionMatrix);
        }
        else if (_camera.depthTextureMode == DepthTextureMode.None)
        {
            _camera.depthTextureMode = DepthTextureMode.Depth;
        }
    }

    Vector4 SetTestValue(Camera cam, float uvW, float uvH)
    {
        if (cam == null) { return Vector4.zero; }
        // 0.008726646 is about π/360, which turns fieldOfView in degrees into half the angle in
        // radians. With fov 90, aspect 2 and pixelWidth 1000, this gives tanHalfFov 1, tanHalfFovH
        // 2 and dW 0.004.
        float tanHalfFov = Mathf.Tan(0.008726646f * cam.fieldOfView);
        float tanHalfFovH = tanHalfFov * cam.aspect;
        float dW = tanHalfFovH / (0.5f * cam.pixelWidth);
        float dH = tanHalfFov / (0.5f * cam.pixelHeight);
        float jitterDW = dW * uvW;
        float jitterDH = dH * uvH;
        return new Vector4(tanHalfFovH, tanHalfFov, jitterDW, jitterDH);
    }

    Vector4 SetTestValue(Camera cam)
    {
        return SetTestValue(cam, 0, 0);
    }

    Matrix4x4 PerspectiveOffCenter(Camera cam)
    {
        return PerspectiveOffCenter(cam, 0f, 0f);
    }

    Matrix4x4 PerspectiveOffCenter(Camera cam, float uvW, float uvH)
    {
        // Both horizontal edges move by jitterDW·n. With tanHalfFovH 1, a jitter of 0.1 and n 0.5,
        // left is -0.45 and right is 0.55.
        if (cam == null) { return Matrix4x4.identity; }
        float tanHalfFov = Mathf.Tan(0.008726646f * cam.fieldOfView);
        float tanHalfFovH = tanHalfFov * cam.aspect;
        float dW = tanHalfFovH / (0.5f * cam.pixelWidth);
        float dH = tanHalfFov / (0.5f * cam.pixelHeight);
        float jitterDW = dW * uvW;
        float jitterDH = dH * uvH;
        float fv = cam.farClipPlane;
        float n = cam.nearClipPlane;
        float left = (-(tanHalfFovH - jitterDW)) * n;
        float right = (+(tanHalfFovH + jitterDW)) * n;
        float bottom = (-(tanHalfFov - jitterDH)) * n;
        float top = (+(tanHalfFov + jitterDH)) * n;
        return CalculateFrustumMatrix(left, right, bottom, top, n, fv);
    }

    void DrawFullscreenTriangle()
    {
        // The push and pop keep the ortho load from leaking into the GL matrices used by the mesh
        // draws that follow.
        GL.PushMatrix();
        GL.LoadOrtho(); // Note: setup ortho projection

        GL.Begin(GL.QUADS); // Note: four vertices make a full screen quad

        GL.MultiTexCoord2(0, 0.0f, 0.0f); // Note: bottom left vertex UV
        GL.Vertex3(0.0f, 0.0f, 0.0f); // Note: bottom left vertex position

        GL.MultiTexCoord2(0, 1f, 0.0f); // Note: bottom right vertex UV
        GL.Vertex3(1f, 0.0f, 0.0f); // Note: bottom right vertex position

        GL.MultiTexCoord2(0, 1f, 1f); // Note: upper right vertex UV
        GL.Vertex3(1f, 1f, 0f); // Note: upper right vertex position
        
        GL.MultiTexCoord2(0, 0.0f, 1f); // Note: upper left vertex UV
        GL.Vertex3(0f, 1f, 0f); // Note: upper left vertex position


        GL.End();

        GL.PopMatrix();
    }

    void IfMismatched(ref RenderTexture buffer, int width, int height, RenderTextureFormat format, FilterMode filterMode, int depth = 0)
    {
        // Release if the texture is incompatible.
        if (buffer != null)
        {
            // Depth bits are not compared, so a buffer that differs only in depth is kept.
            if (buffer.width != width || buffer.height != height || buffer.format != format || buffer.filterMode != filterMode)
            {
                RenderTexture.ReleaseTemporary(buffer);
                buffer = null;
            }
        }

        // (Re)create the texture.
        if (buffer == null)
        {
            buffer = RenderTexture.GetTemporary(width, height, depth, format);
            buffer.filterMode = filterMode;
            buffer.wrapMode = TextureWrapMode.Clamp;
        }
    }

    // Create a material from the given shader if the current material is empty or somehow using another shader.
    void CheckMaterial(ref Material m, Shader s)
    {
        if (s != null)
        {
            // A new material is made when none exists or when it uses another shader; a missing
            // shader leaves m unchanged and logs a warning on every call.
            if (m == null || m.shader != s)
            {
                m = new Material(s);
            }

            if (m != null)
            {
                m.hideFlags = HideFlags.DontSave;
            }
        }
        else
        {
            Debug.LogWarning("missing shader", this);
        }
    }

    void ApplyKeyword(Material m, string keyword, bool state)
    {
        // Changes the keyword only when its current state differs from the requested one.
        if (state != m.IsKeywordEnabled(keyword))
        {
            if (state)
            {
                m.EnableKeyword(keyword);
            }
            else
            {
                m.DisableKeyword(keyword);
            }
        }
    }
}
