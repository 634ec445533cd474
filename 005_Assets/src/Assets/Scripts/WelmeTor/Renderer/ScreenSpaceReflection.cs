/*
 * Image effect on a camera that draws screen-space reflections from the textures a
 * ScreenSpaceBuffer produced. Start loads the reflection and blur materials, and Update turns on
 * the camera depth texture when that depth source is chosen. Each OnRenderImage selects a
 * depth-source shader keyword and passes projection data and tuning values to the material and
 * also as _GSSR_ globals. It then either shows a debug pass or renders the reflection, optionally
 * downsampled and blurred, and combines it with the source image. When the buffer or its textures
 * are missing, the image is copied through unchanged.
 */
using System;
using UnityEngine;

namespace WelmeTorRenderer
{
	public class ScreenSpaceReflection : MonoBehaviour
	{
		public ScreenSpaceBuffer screenSpaceBuffer;
		public DepthBuffer depthBuffer = DepthBuffer.UseCameraDepthBuffer;
		/// <summary>
		/// Enum values 0 to 3 are used directly as material pass indices. ShowOnlyReflection and
		/// ScreenSpaceReflection go through passes 4, 5 and 6 instead.
		/// </summary>
		public BufferToShow bufferToShow = BufferToShow.ScreenSpaceReflection;

		[Header("Blur")]
		[Range(1, 4)]
		public int downscale = 2;
		[Range(0, 8)]
		public int iterations = 2;
		[Range(0.1f, 1f)]
		public float blurSpread = 0.25f;

		[Header("Fade factors")]
		[Range(-1, 1f)]
		public float cutOffStart = -1f;
		[Range(-1, 1f)]
		public float cutOffEnd = 0.2f;
		[Range(0, 1)]
		public float fresnelFactorStart = 0.8f;
		[Range(0, 1)]
		public float faceViewerFactor = 0.2f;

		[Header("Tweak these to fix artifacts")]
		[Range(1, 100)]
		public float linearCoefficient = 10;
		[Range(0, 0.2f)]
		public float zBias = 0.012f;

		[Header("Try to keep this number small")]
		[Range(8, 256)]
		public int maxRayMarchIterations = 64;

		private Camera _targetCamera;
		private Material _material;
		private Material _materialBlur;
		/// <summary>
		/// Persistent copy of the final image, kept at the source size and exposed as the global
		/// _GSSR_OpaqueWithSSR.
		/// </summary>
		private RenderTexture _GSSR_OpaqueWithSSR;

		void Start()
		{
			_targetCamera = GetComponent<Camera>();
			_material = new Material(Resources.Load<Shader>("Shaders/ScreenSpaceReflection"));
			_materialBlur = new Material(Resources.Load<Shader>("Shaders/BlurEffectConeTaps"));
		}

		private static class Uniforms
		{
			internal static readonly int ScreenSpaceColorBuffer = Shader.PropertyToID("_ScreenSpaceColorBuffer");
			internal static readonly int ScreenSpaceDepthBuffer = Shader.PropertyToID("_ScreenSpaceDepthBuffer");

			internal static readonly int ProjInfo = Shader.PropertyToID("_ProjInfo");
			internal static readonly int ProjMatrix = Shader.PropertyToID("_ProjMatrix");
			internal static readonly int CutoffStart = Shader.PropertyToID("_Cutoff_Start");
			internal static readonly int CutoffEnd = Shader.PropertyToID("_Cutoff_End");
			internal static readonly int FresnelStart = Shader.PropertyToID("_FresnelStart");
			internal static readonly int FaceViewerFactor = Shader.PropertyToID("_FaceViewerFactor");
			internal static readonly int LinearStepK = Shader.PropertyToID("_LinearStepK");
			internal static readonly int Bias = Shader.PropertyToID("_Bias");
			internal static readonly int MaxIter = Shader.PropertyToID("_MaxIter");
			internal static readonly int Original = Shader.PropertyToID("_Original");
		}

		public enum DepthBuffer
		{
			UseCameraDepthBuffer,
			UseRenderTextureDepthBuffer,
			UseRenderTextureColorBuffer,
		}

		public enum BufferToShow
		{
			Off,
			Normal,
			ReflectAmount,
			DepthBuffer,
			ShowOnlyReflection,
			ScreenSpaceReflection
		}

		void Update()
		{
			if (depthBuffer == DepthBuffer.UseCameraDepthBuffer)
			{
				// The flag is OR-ed in so other depth modes stay on, and it is never removed when
				// another option is picked.
				_targetCamera.depthTextureMode |= DepthTextureMode.Depth;
			}
		}

		void FourTapCone(RenderTexture source, RenderTexture dest, int iteration)
		{
			// The tap offset grows with each pass: blurSpread 0.25 gives 0.5, 0.75 and 1.0 for
			// iterations 0, 1 and 2, widening the blur.
			float off = 0.5f + iteration * blurSpread;
			Graphics.BlitMultiTap(source, dest, _materialBlur,
				new Vector2(-off, -off),
				new Vector2(-off, off),
				new Vector2(off, off),
				new Vector2(off, -off)
			);
		}

		void DownSample4X(RenderTexture source, RenderTexture dest)
		{
			// Four diagonal taps at a fixed offset of 1 while writing into the smaller target.
			Graphics.BlitMultiTap(source, dest, _materialBlur,
				new Vector2(-1f, -1f),
				new Vector2(-1f, 1f),
				new Vector2(1f, 1f),
				new Vector2(1f, -1f)
			);
		}

		[ImageEffectOpaque]
		void OnRenderImage(RenderTexture src, RenderTexture dest)
		{
			// Recreated when missing or when the source size has changed.
			if (_GSSR_OpaqueWithSSR == null ||
				 (_GSSR_OpaqueWithSSR.width != src.width || _GSSR_OpaqueWithSSR.height != src.height))
			{
				if (_GSSR_OpaqueWithSSR != null)
					Destroy(_GSSR_OpaqueWithSSR);
				_GSSR_OpaqueWithSSR = new RenderTexture(src.width, src.height, 0, RenderTextureFormat.ARGBFloat);
				_GSSR_OpaqueWithSSR.filterMode = FilterMode.Point;
			}

			if (screenSpaceBuffer == null ||
				screenSpaceBuffer.screenSpaceColorBuffer == null ||
				screenSpaceBuffer.screenSpaceDepthBuffer == null)
			{
				Graphics.Blit(src, dest);
				return;
			}

			switch (depthBuffer)
			{

				case DepthBuffer.UseCameraDepthBuffer:
					_material.EnableKeyword("USE_CAMERA_DEPTH_BUFFER");
					_material.DisableKeyword("USE_RENDER_DEPTH_TEXTURE_BUFFER");
					_material.DisableKeyword("USE_RENDER_COLOR_TEXTURE_BUFFER");
					break;

				case DepthBuffer.UseRenderTextureDepthBuffer:
					_material.EnableKeyword("USE_RENDER_DEPTH_TEXTURE_BUFFER");
					_material.DisableKeyword("USE_CAMERA_DEPTH_BUFFER");
					_material.DisableKeyword("USE_RENDER_COLOR_TEXTURE_BUFFER");
					break;

				case DepthBuffer.UseRenderTextureColorBuffer:
					_material.EnableKeyword("USE_RENDER_COLOR_TEXTURE_BUFFER");
					_material.DisableKeyword("USE_RENDER_DEPTH_TEXTURE_BUFFER");
					_material.DisableKeyword("USE_CAMERA_DEPTH_BUFFER");
					break;
			}

			_material.SetTexture(Uniforms.ScreenSpaceColorBuffer, screenSpaceBuffer.screenSpaceColorBuffer);
			_material.SetTexture(Uniforms.ScreenSpaceDepthBuffer, screenSpaceBuffer.screenSpaceDepthBuffer);

			var cam = _targetCamera;
			var proj = cam.projectionMatrix;

			// On Direct3D, row 2 becomes half of row 2 plus half of row 3, which maps clip depth
			// z/w from -1..1 to 0..1.
			if (SystemInfo.graphicsDeviceVersion.IndexOf("Direct3D", StringComparison.Ordinal) > -1)
			{
				for (int i = 0; i < 4; i++)
				{
					proj[2, i] = proj[2, i] * 0.5f + proj[3, i] * 0.5f;
				}
			}

			int width = cam.pixelWidth;
			int height = cam.pixelHeight;

			// Built from the x and y scales proj[0] and proj[5] and the offsets proj[2] and
			// proj[6]. For example, width 1920 with proj[0] 1 and proj[2] 0 gives x ≈ -0.00104 and
			// z = 1.
			var projInfo = new Vector4(
				-2.0f / (width * proj[0]),
				-2.0f / (height * proj[5]),
				(1.0f - proj[2]) / proj[0],
				(1.0f + proj[6]) / proj[5]);

			_material.SetVector(Uniforms.ProjInfo, projInfo);
			_material.SetMatrix(Uniforms.ProjMatrix, proj);

			// Apply uniform variables
			if (cutOffStart >= cutOffEnd)
			{
				cutOffStart = cutOffEnd;
			}

			_material.SetFloat(Uniforms.CutoffStart, cutOffStart);
			_material.SetFloat(Uniforms.CutoffEnd, cutOffEnd);

			_material.SetFloat(Uniforms.FresnelStart, fresnelFactorStart);
			_material.SetFloat(Uniforms.FaceViewerFactor, faceViewerFactor);

			_material.SetFloat(Uniforms.LinearStepK, linearCoefficient);
			_material.SetFloat(Uniforms.Bias, zBias);

			_material.SetInt(Uniforms.MaxIter, maxRayMarchIterations);

			// The same values are published globally so other shaders can read them; the cutoff
			// and fresnel values are set only on the material.
			Shader.SetGlobalVector("_GSSR_ProjInfo", projInfo);
			Shader.SetGlobalMatrix("_GSSR_ProjMatrix", proj);

			Shader.SetGlobalFloat("_GSSR_FaceViewerFactor", faceViewerFactor);
			Shader.SetGlobalFloat("_GSSR_LinearStepK", linearCoefficient);
			Shader.SetGlobalFloat("_GSSR_Bias", zBias);
			Shader.SetGlobalFloat("_GSSR_MaxIter", maxRayMarchIterations);

			Shader.SetGlobalTexture("_GSSR_ScreenSpaceColorBuffer", screenSpaceBuffer.screenSpaceColorBuffer);
			Shader.SetGlobalTexture("_GSSR_ScreenSpaceDepthBuffer", screenSpaceBuffer.screenSpaceDepthBuffer);

			// The debug modes Off, Normal, ReflectAmount and DepthBuffer run the pass whose index
			// equals the enum value through a temporary texture. They then return before
			// _GSSR_OpaqueWithSSR is refreshed.
			if ((int)bufferToShow < 4) // Final result is in _BufferToShow.screenSpaceReflection and _BufferToShow.showOnlyReflection
			{
				var tmp = RenderTexture.GetTemporary(src.width, src.height, 0, RenderTextureFormat.Default);

				Graphics.Blit(src, tmp, _material, (int)bufferToShow);
				Graphics.Blit(tmp, dest);

				RenderTexture.ReleaseTemporary(tmp);
				return;
			}
			else
			{
				// Combined passes are expected in src
				if (iterations == 0 && downscale <= 1)
				{
					// No resizing or iterations
					if (bufferToShow == BufferToShow.ShowOnlyReflection)
						Graphics.Blit(src, dest, _material, 4);
					else
						Graphics.Blit(src, dest, _material, 6);
				}
				else
				{
					// Resizing and iterations
					int hw = src.width;
					int hh = src.height;
					// Uses an HDR intermediate format when the camera allows HDR, so bright
					// reflection values are kept.
					var renderTextureFormat = _targetCamera.allowHDR ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default;

					var tmp0 = RenderTexture.GetTemporary(hw, hh, 0, renderTextureFormat);
					// This path also runs with downscale 1 whenever iterations is above zero.
					var tmp1 = RenderTexture.GetTemporary(hw / downscale, hh / downscale, 0, renderTextureFormat);

					// Pass 4 renders the reflection alone at full size, and the result is then
					// downsampled into tmp1.
					Graphics.Blit(src, tmp0, _material, 4);

					DownSample4X(tmp0, tmp1);
					RenderTexture.ReleaseTemporary(tmp0);

					// Ping-pong: each iteration blurs into a new temporary and releases the
					// previous one, so tmp1 always holds the latest result.
					for (int itt = 0; itt < iterations; itt++)
					{
						var tmp2 = RenderTexture.GetTemporary(hw / downscale, hh / downscale, 0, renderTextureFormat);
						FourTapCone(tmp1, tmp2, itt);
						RenderTexture.ReleaseTemporary(tmp1);
						tmp1 = tmp2;
					}

					if (bufferToShow == BufferToShow.ShowOnlyReflection)
						Graphics.Blit(tmp1, dest);
					else
					{
						// Pass 5 combines the blurred reflection with the untouched source, which
						// is passed in as _Original.
						_material.SetTexture(Uniforms.Original, src);
						Graphics.Blit(tmp1, dest, _material, 5);
					}

					RenderTexture.ReleaseTemporary(tmp1);
				}
			}

			// Copies the final image so later rendering can sample it through the global texture.
			Graphics.Blit(dest, _GSSR_OpaqueWithSSR);
			Shader.SetGlobalTexture("_GSSR_OpaqueWithSSR", _GSSR_OpaqueWithSSR);
		}
	}
}
