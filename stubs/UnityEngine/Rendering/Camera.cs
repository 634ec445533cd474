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

        public Matrix4x4 projectionMatrix
        {
            get
            {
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
    }
}
