/*
 * Renders a per-pixel velocity buffer for one camera into a two-channel float render texture.
 * RenderVel is the entry point: it resets the camera projection, makes sure the material and a
 * depth texture exist, then draws a full-screen quad with current and previous view-projection
 * matrices, followed by each awake tagged mesh with its current and previous model matrices. The
 * previous view matrix lives in prevMatBoth between calls, so RenderVel is meant to run once per
 * frame. The buffer is a temporary render texture reused across calls and released in OnDisable.
 */
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.Rendering;

public class CTAAVR_Velocity_OPENVR : MonoBehaviour
{

    public Shader velocityShader;
    public Camera.StereoscopicEye VRCameraEYE = Camera.StereoscopicEye.Left;

    const RenderTextureFormat VelocityFormat = RenderTextureFormat.RGFloat;
    Material g_velocityMaterial;
    /// <summary>
    /// Last call's world-to-view matrix; null until the first RenderVel, which seeds it with the
    /// current matrix so current and previous agree on that frame.
    /// </summary>
    Matrix4x4? prevMatBoth = null;

    [System.NonSerialized, HideInInspector]
    public RenderTexture velocityBuffer;

    /// <summary>
    /// Last nonzero Time.timeScale seen by RenderVel; SavedTimeScale holds its value from before
    /// the latest update.
    /// </summary>
    float timeScale;
    float savedTimeScale;
    Camera _camera;

    public float SavedTimeScale
    {
        get { return savedTimeScale; }
        private set { savedTimeScale = value; }
    }

    Matrix4x4 CalcClipProjection(Camera cam, float offsetX, float offsetY)
    {
        if (cam == null)
        {
            return Matrix4x4.identity;
        }

        var tanHalfFovY = Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        var tanHalfFovX = tanHalfFovY * cam.aspect;
        // Converts a pixel offset into tangent units, since half the pixel width spans
        // tanHalfFovX. Example: width 1000 and tanHalfFovX 1 give scaleX 0.002, so offsetX 0.5
        // gives subX 0.001.
        var scaleX = tanHalfFovX / (0.5f * cam.pixelWidth);
        var scaleY = tanHalfFovY / (0.5f * cam.pixelHeight);
        var subX = scaleX * offsetX;
        var subY = scaleY * offsetY;

        var farZ = cam.farClipPlane;
        var nearZ = cam.nearClipPlane;
        // Frustum edges on the near plane, shifted by the offset; with zero offset they are
        // symmetric around the axis.
        var left = (subX - tanHalfFovX) * nearZ;
        var right = (subX + tanHalfFovX) * nearZ;
        var bottom = (subY - tanHalfFovY) * nearZ;
        var top = (subY + tanHalfFovY) * nearZ;

        return Calc_Orthographic_Matrix_KM(left, right, bottom, top, nearZ, farZ);
    }

    void Awake()
    {
        _camera = GetComponent<Camera>();
    }

    void Start()
    {
        timeScale = Time.timeScale;
    }

    void OnDisable()
    {
        if (velocityBuffer != null)
        {
            RenderTexture.ReleaseTemporary(velocityBuffer);
            velocityBuffer = null;
        }
    }

    Vector4 CalcUvToCameraRay(Camera cam)
    {
        return CalcUvToCameraRay(cam, 0.0f, 0.0f);
    }

    Matrix4x4 CalcPerspProjectionMat(Camera cam)
    {
        return CalcClipProjection(cam, 0.0f, 0.0f);
    }

    Vector4 CalcUvToCameraRay(Camera cam, float offsetX, float offsetY)
    {
        if (cam == null)
        {
            return Vector4.zero;
        }

        var tanHalfFovY = Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        var tanHalfFovX = tanHalfFovY * cam.aspect;
        var scaleX = tanHalfFovX / (0.5f * cam.pixelWidth);
        var scaleY = tanHalfFovY / (0.5f * cam.pixelHeight);
        var subX = scaleX * offsetX;
        var subY = scaleY * offsetY;

        // x and y carry the half-extent tangents, z and w the offset shift in the same units.
        return new Vector4(tanHalfFovX, tanHalfFovY, subX, subY);
    }

    void DrawFullScreenQuad()
    {
        GL.PushMatrix();
        // LoadOrtho maps 0..1 onto the whole target, so the quad covers it; Push and Pop keep the
        // caller's matrices.
        GL.LoadOrtho();
        GL.Begin(GL.QUADS);

        GL.MultiTexCoord2(0, 0.0f, 0.0f); GL.Vertex3(0.0f, 0.0f, 0.0f);
        GL.MultiTexCoord2(0, 1.0f, 0.0f); GL.Vertex3(1.0f, 0.0f, 0.0f);
        GL.MultiTexCoord2(0, 1.0f, 1.0f); GL.Vertex3(1.0f, 1.0f, 0.0f);
        GL.MultiTexCoord2(0, 0.0f, 1.0f); GL.Vertex3(0.0f, 1.0f, 0.0f);

        GL.End();
        GL.PopMatrix();
    }

    void AllocRTForVelocity(ref RenderTexture rt, int width, int height, RenderTextureFormat format, FilterMode filterMode, int depth = 0)
    {
        // An existing texture is kept only when size, format and filter mode all match; otherwise
        // it is released and replaced.
        if (rt != null)
        {
            // Check the size of the already allocated RT.
            if (rt.width != width || rt.height != height || rt.format != format || rt.filterMode != filterMode)
            {
                RenderTexture.ReleaseTemporary(rt);
                rt = null;
            }
        }

        if (rt == null)
        {
            // Allocate a new RT.
            rt = RenderTexture.GetTemporary(width, height, depth, format);
            rt.filterMode = FilterMode.Point;
            rt.wrapMode = TextureWrapMode.Clamp;
        }
    }

    /// <summary>
    /// Row 3 holds -1 in column 2, so w becomes -z and the result divides by view depth like a
    /// perspective projection.
    /// </summary>
    Matrix4x4 Calc_Orthographic_Matrix_KM(float left, float right, float bottom, float top, float zNear, float zFar)
    {
        float x = 2f * zNear / (right - left);
        float y = 2f * zNear / (top - bottom);
        float a = (right + left) / (right - left);
        float b = (top + bottom) / (top - bottom);
        float c = -(zFar + zNear) / (zFar - zNear);
        float d = -(2f * zFar * zNear) / (zFar - zNear);
        float e = -1f;
        return new Matrix4x4
        {
            [0, 0] = x,
            [0, 1] = 0,
            [0, 2] = a,
            [0, 3] = 0,
            [1, 0] = 0,
            [1, 1] = y,
            [1, 2] = b,
            [1, 3] = 0,
            [2, 0] = 0,
            [2, 1] = 0,
            [2, 2] = c,
            [2, 3] = d,
            [3, 0] = 0,
            [3, 1] = 0,
            [3, 2] = e,
            [3, 3] = 0
        };
    }

    void EnsureArrayKeyword(Material material, string keyword, bool value)
    {
        // Touches the keyword only when its state differs from the requested one.
        if (value != material.IsKeywordEnabled(keyword))
        {
            if (value)
            {
                material.EnableKeyword(keyword);
            }
            else
            {
                material.DisableKeyword(keyword);
            }
        }
    }

    void EnsureMaterial(ref Material mat, Shader shader)
    {
        if (shader != null)
        {
            // A new material is made when none exists or the shader changed.
            if (mat == null || (mat.shader != shader))
            {
                mat = new Material(shader);
            }
            if (mat != null)
            {
                mat.hideFlags = HideFlags.DontSave;
            }
        }
        else
        {
            Debug.LogWarning("missing shader", this);
        }
    }

    public void RenderVel()
    {
        var cam = GetComponent<Camera>();
        var cacheProj = cam.projectionMatrix;
        // Resetting gives the camera's default projection for the matrices below; the projection
        // cached beforehand is restored at the end as the stereo matrix of VRCameraEYE.
        cam.ResetProjectionMatrix();
        cam.ResetStereoProjectionMatrices();
        EnsureMaterial(ref g_velocityMaterial, velocityShader);

        // Orthographic cameras, no depth texture or no material end the call; depth mode is
        // switched on so a later call can proceed.
        if (_camera.orthographic || _camera.depthTextureMode == DepthTextureMode.None || g_velocityMaterial == null)
        {
            if (_camera.depthTextureMode == DepthTextureMode.None)
            {
                _camera.depthTextureMode = DepthTextureMode.Depth;
            }
            return;
        }

        SavedTimeScale = timeScale;
        // A timeScale of 0 keeps the last nonzero value: after 1 then a pause at 0, timeScale
        // stays 1.
        timeScale = Time.timeScale == 0.0f ? timeScale : Time.timeScale;

        var width = _camera.pixelWidth;
        var height = _camera.pixelHeight;

        // Requests a 24-bit depth buffer, cleared below together with colour.
        AllocRTForVelocity(ref velocityBuffer, width, height, RenderTextureFormat.RGFloat, FilterMode.Point, 24);

        var projMat = _camera.projectionMatrix;
        var worldToViewMat = _camera.worldToCameraMatrix;
        var nonJitteredMatrix = projMat * worldToViewMat;

        if (prevMatBoth == null)
        {
            prevMatBoth = worldToViewMat;
        }

        // The caller's active target is saved and put back after drawing.
        var previous = RenderTexture.active;
        RenderTexture.active = velocityBuffer;
        GL.Clear(true, true, Color.black);

        g_velocityMaterial.SetVector("_Corner", CalcUvToCameraRay(_camera));
        g_velocityMaterial.SetMatrix("_CurrV", worldToViewMat);
        g_velocityMaterial.SetMatrix("_CurrVP", nonJitteredMatrix);
        // The previous view-projection pairs this frame's projection with last call's view matrix,
        // so only view changes differ between the two.
        g_velocityMaterial.SetMatrix("_PrevVP", projMat * prevMatBoth.Value);
        g_velocityMaterial.SetPass(0);

        DrawFullScreenQuad();

        // Null, sleeping or mesh-less entries are skipped; skinned meshes use pass 2, others pass
        // 1. Meshes draw with identity because their transforms arrive through _CurrM and _PrevM.
        foreach (var dynMesh in DynamicObjectTag.activeObjects)
        {
            if (dynMesh == null) continue;
            if (dynMesh.sleeping) continue;
            if (dynMesh.mesh == null) continue;

            g_velocityMaterial.SetMatrix("_CurrM", dynMesh.localToWorldCurr);
            g_velocityMaterial.SetMatrix("_PrevM", dynMesh.localToWorldPrev);
            g_velocityMaterial.SetPass(dynMesh.useSkinnedMesh ? 2 : 1);

            for (int submesh = 0; submesh != dynMesh.mesh.subMeshCount; submesh++)
            {
                Graphics.DrawMeshNow(dynMesh.mesh, Matrix4x4.identity, submesh);
            }
        }

        RenderTexture.active = previous;

        // Stored for the next call's _PrevVP.
        prevMatBoth = worldToViewMat;

        // Only the stereo matrix of the configured eye gets the cached projection back.
        cam.SetStereoProjectionMatrix(VRCameraEYE, cacheProj);
    }
}
