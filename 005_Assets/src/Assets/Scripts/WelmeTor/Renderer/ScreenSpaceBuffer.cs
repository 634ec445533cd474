/*
 * Keeps a hidden helper camera that, on each UpdateBuffersNow call, copies a source camera's
 * settings and pose. It renders the scene with a replacement shader into a float color texture and
 * a depth texture that match the camera's pixel size. It also publishes the four SSR tuning values
 * as global shader floats. Awake must run first to create the camera and load the shader, and
 * ScreenSpaceReflection reads the two textures afterwards.
 */
using UnityEngine;

namespace WelmeTorRenderer
{
	public class ScreenSpaceBuffer : MonoBehaviour
	{
		[Range(0.0f, 2.0f)]
		public float SSRGlobalAmount = 1f;
		[Range(0.0f, 1.0f)]
		public float SSRGlobalInject;

		[Range(-1.0f, 1.0f)]
		public float SSRGlossAdd = -0.5f;
		[Range(0.0f, 2.0f)]
		public float SSRGlossMul = 2f;

		public RenderTexture screenSpaceColorBuffer;
		public RenderTexture screenSpaceDepthBuffer;

		private Camera _camera;
		private Shader _screenSpaceBuffer;

		protected void Awake()
		{
			_camera = GetComponent<Camera>();
			if (_camera == null)
			{
				_camera = gameObject.AddComponent<Camera>();
			}
			// The camera is kept disabled so it renders only when UpdateBuffersNow calls
			// RenderWithShader, not on its own each frame.
			_camera.enabled = false;

			_screenSpaceBuffer = Resources.Load<Shader>("Shaders/ScreenSpaceBuffer");
		}
		
		public void UpdateBuffersNow(Camera CameraSource)
		{
			if (!enabled)
				return;

			// CopyFrom overwrites every camera setting, so the lines after it reapply the disabled
			// state, no depth texture and a transparent black clear.
			_camera.CopyFrom(CameraSource);

			_camera.enabled = false;
			_camera.depthTextureMode = DepthTextureMode.None;
			_camera.clearFlags = CameraClearFlags.SolidColor;
			_camera.backgroundColor = new Color(0, 0, 0, 0);

			// The helper camera's view comes from this GameObject's transform, so the source pose
			// is copied onto it.
			Transform t = CameraSource.transform;
			transform.position = t.position;
			transform.rotation = t.rotation;
			transform.localScale = t.localScale;

			// The textures are recreated only when missing or when the camera's pixel size has
			// changed, and the old one is released first.
			if (screenSpaceColorBuffer == null ||
				screenSpaceColorBuffer.width != _camera.pixelWidth ||
				screenSpaceColorBuffer.height != _camera.pixelHeight)
			{
				if (screenSpaceColorBuffer != null)
					screenSpaceColorBuffer.Release();
				screenSpaceColorBuffer = new RenderTexture(
					_camera.pixelWidth, _camera.pixelHeight, 0,
					RenderTextureFormat.ARGBFloat);
				screenSpaceColorBuffer.name = "Screen Space Color Buffer";
				screenSpaceColorBuffer.autoGenerateMips = false;
				screenSpaceColorBuffer.filterMode = FilterMode.Point;
			}

			if (screenSpaceDepthBuffer == null ||
				screenSpaceDepthBuffer.width != _camera.pixelWidth ||
				screenSpaceDepthBuffer.height != _camera.pixelHeight)
			{
				if (screenSpaceDepthBuffer != null)
					screenSpaceDepthBuffer.Release();
				screenSpaceDepthBuffer = new RenderTexture(
					_camera.pixelWidth, _camera.pixelHeight, 24, RenderTextureFormat.Depth);
				screenSpaceDepthBuffer.name = "Screen Space Depth Buffer";
				screenSpaceDepthBuffer.autoGenerateMips = false;
				screenSpaceDepthBuffer.filterMode = FilterMode.Point;
			}

			Shader.SetGlobalFloat("_SSRGlobalAmount", SSRGlobalAmount);
			Shader.SetGlobalFloat("_SSRGlobalInject", SSRGlobalInject);
			Shader.SetGlobalFloat("_SSRGlossAdd", SSRGlossAdd);
			Shader.SetGlobalFloat("_SSRGlossMul", SSRGlossMul);

			_camera.SetTargetBuffers(screenSpaceColorBuffer.colorBuffer, screenSpaceDepthBuffer.depthBuffer);
			// Only objects whose RenderType tag matches a subshader in the replacement shader are
			// drawn.
			_camera.RenderWithShader(_screenSpaceBuffer, "RenderType");
		}
	}
}
