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
        /// <summary>The scene the camera draws; the default (handle 0) is every scene.</summary>
        public SceneManagement.Scene scene { get; set; }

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

        /// <summary>Renders the camera: the stand-in draws nothing, it calls the onPreCull callbacks (the player loop renders each enabled camera after LateUpdate).</summary>
        public void Render() => onPreCull?.Invoke(this);
    }
}
