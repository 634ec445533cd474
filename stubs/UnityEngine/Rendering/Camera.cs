// Stand-in for UnityEngine.Camera: its settings (no image is rendered).
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public static Camera[] allCameras => FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float aspect { get; set; } = 16f / 9f;
        public float depth { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public CameraType cameraType { get; set; } = CameraType.Game;
        /// <summary>The part of the screen (or target texture) drawn into, 0..1.</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }
        public int eventMask { get; set; } = -1;
        public bool useOcclusionCulling { get; set; } = true;
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        /// <summary>The scene the camera draws; the default (handle 0) is every scene.</summary>
        public SceneManagement.Scene scene { get; set; }

        /// <summary>The screen position (pixels; z: the distance in front of the camera) of a world point.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint(position);
            Vector3 clip = projectionMatrix.MultiplyPoint(view);
            return new Vector3((clip.x + 1) / 2 * Screen.width, (clip.y + 1) / 2 * Screen.height, -view.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);

        /// <summary>The ray from the camera through a screen point (pixels of the screen).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Matrix4x4 inv = (projectionMatrix * worldToCameraMatrix).inverse;
            float x = position.x / Screen.width * 2 - 1, y = position.y / Screen.height * 2 - 1;
            Vector3 near = inv.MultiplyPoint(new Vector3(x, y, -1)), far = inv.MultiplyPoint(new Vector3(x, y, 1));
            return new Ray(near, far - near);
        }

        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreCull;

        /// <summary>Camera space looks down -z, as in the engine.</summary>
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix;

        private Matrix4x4? m_ProjectionOverride;

        // The perspective projection of the camera's settings, unless a script has set one (ResetProjectionMatrix
        // goes back to the settings').
        public Matrix4x4 projectionMatrix
        {
            set => m_ProjectionOverride = value;
            get
            {
                if (m_ProjectionOverride.HasValue) return m_ProjectionOverride.Value;
                var f = 1f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
                var m = new Matrix4x4 { m00 = f / aspect, m11 = f, m22 = (farClipPlane + nearClipPlane) / (nearClipPlane - farClipPlane), m32 = -1f };
                m.m23 = 2f * farClipPlane * nearClipPlane / (nearClipPlane - farClipPlane);
                return m;
            }
        }

        public Matrix4x4 cullingMatrix => projectionMatrix * worldToCameraMatrix;

        /// <summary>Renders the camera: the stand-in draws nothing, it calls the onPreCull callbacks (the player loop renders each enabled camera after LateUpdate),
        /// then sends the camera's GameObject OnPreCull, OnPreRender, OnRenderImage (the camera's image, then its target: null is the screen) and OnPostRender.</summary>
        public void Render()
        {
            onPreCull?.Invoke(this);
            var behaviours = GetComponents<MonoBehaviour>().Where(b => b.m_Started && b.isActiveAndEnabled).ToList();
            foreach (var b in behaviours) Lifecycle.Call(b, "OnPreCull");
            foreach (var b in behaviours) Lifecycle.Call(b, "OnPreRender");
            var source = new RenderTexture(targetTexture != null ? targetTexture.width : Screen.width, targetTexture != null ? targetTexture.height : Screen.height, 24);
            foreach (var b in behaviours) Lifecycle.Call(b, "OnRenderImage", source, targetTexture);
            foreach (var b in behaviours) Lifecycle.Call(b, "OnPostRender");
        }

        // For the Unity app (005): stereo, HDR and MSAA settings, target display and buffers, command buffers by
        // event (kept, not run: nothing is drawn), the frustum's corners, screen-to-world points.
        public enum MonoOrStereoscopicEye { Left, Right, Mono }
        public enum StereoscopicEye { Left, Right }
        private readonly Matrix4x4?[] m_StereoProjection = new Matrix4x4?[2];
        public Matrix4x4 GetStereoProjectionMatrix(StereoscopicEye eye) => m_StereoProjection[(int)eye] ?? projectionMatrix;
        public void SetStereoProjectionMatrix(StereoscopicEye eye, Matrix4x4 matrix) => m_StereoProjection[(int)eye] = matrix;
        /// <summary>The camera's rect in pixels of the screen (or of its target texture).</summary>
        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
            set
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }
        /// <summary>The rendering path in use: the player settings' default is forward.</summary>
        public RenderingPath actualRenderingPath => renderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : renderingPath;
        public static Camera current { get; internal set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public DepthTextureMode depthTextureMode { get; set; }
        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;
        public float stereoSeparation { get; set; } = 0.022f;
        public float stereoConvergence { get; set; } = 10f;
        public int targetDisplay { get; set; }
        public int pixelWidth => (int)(rect.width * (targetTexture != null ? targetTexture.width : Screen.width));
        public int pixelHeight => (int)(rect.height * (targetTexture != null ? targetTexture.height : Screen.height));
        private readonly System.Collections.Generic.Dictionary<Rendering.CameraEvent, System.Collections.Generic.List<Rendering.CommandBuffer>> m_CommandBuffers =
            new System.Collections.Generic.Dictionary<Rendering.CameraEvent, System.Collections.Generic.List<Rendering.CommandBuffer>>();
        public void AddCommandBuffer(Rendering.CameraEvent evt, Rendering.CommandBuffer buffer)
        {
            if (!m_CommandBuffers.TryGetValue(evt, out var list)) m_CommandBuffers[evt] = list = new System.Collections.Generic.List<Rendering.CommandBuffer>();
            list.Add(buffer);
        }
        public void RemoveCommandBuffers(Rendering.CameraEvent evt) => m_CommandBuffers.Remove(evt);
        public Rendering.CommandBuffer[] GetCommandBuffers(Rendering.CameraEvent evt) => m_CommandBuffers.TryGetValue(evt, out var list) ? list.ToArray() : new Rendering.CommandBuffer[0];
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; aspect = other.aspect;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize; cullingMask = other.cullingMask;
            backgroundColor = other.backgroundColor; clearFlags = other.clearFlags; rect = other.rect; targetTexture = other.targetTexture;
            allowHDR = other.allowHDR; allowMSAA = other.allowMSAA; depth = other.depth;
            transform.position = other.transform.position; transform.rotation = other.transform.rotation;
        }
        public void ResetProjectionMatrix() => m_ProjectionOverride = null;
        public void ResetStereoProjectionMatrices() => m_StereoProjection[0] = m_StereoProjection[1] = null;
        public void SetTargetBuffers(RenderBuffer colorBuffer, RenderBuffer depthBuffer) { }
        public void RenderWithShader(Shader shader, string replacementTag) => Render();
        public bool RenderToCubemap(RenderTexture cubemap, int faceMask = 63) { Render(); return true; }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var ray = ScreenPointToRay(position);
            return ray.GetPoint(position.z);
        }
        public void CalculateFrustumCorners(Rect viewport, float z, MonoOrStereoscopicEye eye, Vector3[] outCorners)
        {
            var halfHeight = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var halfWidth = halfHeight * aspect;
            float x0 = (viewport.x * 2f - 1f) * halfWidth, x1 = ((viewport.x + viewport.width) * 2f - 1f) * halfWidth;
            float y0 = (viewport.y * 2f - 1f) * halfHeight, y1 = ((viewport.y + viewport.height) * 2f - 1f) * halfHeight;
            outCorners[0] = new Vector3(x0, y0, z);
            outCorners[1] = new Vector3(x0, y1, z);
            outCorners[2] = new Vector3(x1, y1, z);
            outCorners[3] = new Vector3(x1, y0, z);
        }
    }
}
