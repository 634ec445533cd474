/*
 * Applies temporal anti-aliasing with optional adaptive sharpening to one eye of a stereo camera.
 * Each frame, OnPreCull offsets that eye's projection matrix by a small sub-pixel amount taken
 * from two 16-entry tables. OnRenderImage then sharpens or copies the source into _compareTexture
 * and blends it with accumulated history, using the motion buffer from CTAAVelocity_Oculus. Two
 * textures take turns as the history read and written. OnEnable resets the first-frame and
 * alternation flags, and OnDisable frees every texture and both materials.
 */
using UnityEngine;

[AddComponentMenu("Jalmevio Effects/CTAAVR_OCULUS")]
[RequireComponent(typeof (CTAAVelocity_Oculus))]
[RequireComponent(typeof (Camera))]
public class CTAAVR_OCULUS : MonoBehaviour {
public Camera.StereoscopicEye VRCameraEYE;
  public bool CTAA_Enabled = true;
[Header("CTAA Settings")]
[Range(1.0f, 8.0f)] public float TemporalStability = 2.5f;
[Space(5)][Range(0.0f,0.4f)][Tooltip("Adaptive Sharpening Filter Strength, Disabled when at 0")] public float AdaptiveShapness = 0.23f;
[Range(0.25f,0.65f)] public float jitterScale = 0.45f;
  /// <summary>
  /// Sent to the reprojection shader as _RenderPath so it can treat forward rendering differently.
  /// </summary>
  private int _RenderPath; // '1' - Forward, '0' - any other path
private Camera _mainCamera;
private CTAAVelocity_Oculus _velocity;
private Material mat_reproject;
private Material mat_enhance;
private RenderTexture _historyBuffer0;
private RenderTexture _historyBuffer1;
private RenderTexture _compareTexture;
private RenderTexture _stencilBuffer;
/// <summary>
/// Chooses which of _historyBuffer0 and _stencilBuffer is read as history and which is written this
/// frame; flipped at the end of every OnRenderImage.
/// </summary>
private bool UsePingPong;
/// <summary>
/// When set, the next CTAA frame seeds _historyBuffer0 with the current image, so the blend has
/// valid history to read.
/// </summary>
private bool _firstRender;
private bool UseAdaptiveResolve = true;
  private float _adaptive_shapness = 1.0f;
  private float _temporalStability = 1.5f;
  private float AdaptiveGaussian = 0.005f;
  private float AdaptiveBoost = 3000f;
private float[] haltonSequence = new float[] {
		0.5f,		-0.25f,		0.75f,		-0.125f,	0.625f,		0.575f,		-0.875f,	0.0625f,	-0.3f,		0.75f,		-0.25f,		-0.625f,	0.325f,		0.975f,		-0.075f,	0.625f
};
float[] haltonSequenceSecondary = new float[] {
		0.33f,		-0.66f,		0.51f,		0.440f,		-0.77f,		0.12f,		-0.55f,		0.880f,		-0.83f,		0.140f,		0.71f,		-0.34f,		0.87f,		-0.120f,	0.75f,		0.080f
}; 
private int haltonIndex;

private void Awake()
			{
				_mainCamera = GetComponent<Camera>();
				_velocity = GetComponent<CTAAVelocity_Oculus>();
			}
private void Start()
			{
				_mainCamera = GetComponent<Camera>();
				// The depth texture is requested here because the CTAA shaders may sample it.
				_mainCamera.depthTextureMode = DepthTextureMode.Depth;
				if (_mainCamera.actualRenderingPath == RenderingPath.Forward)
				{
				    _RenderPath = 1;		
				} else {
				    _RenderPath = 0;
				}

				CreateMaterials();
				// Derives the private shader values once at start; OnRenderImage repeats this
				// every frame so inspector edits take effect live.
				SetCTAA_Parameters();
			}
private void OnEnable()
			{
				_mainCamera = GetComponent<Camera>();
				_firstRender = true;
				UsePingPong = true;
				CreateMaterials();
				if (_mainCamera.actualRenderingPath == RenderingPath.Forward)
				{
				    _RenderPath = 1;
				    return;
				}
				_RenderPath = 0;
			}
private void SetCTAA_Parameters()
			{
				_temporalStability = TemporalStability;
				// Sharpening is skipped entirely below 0.01. With the default 0.23, strength
				// becomes 0.2 + 1.3 × 0.23 = 0.499 and the Gaussian value becomes 0.005 + 0.003 ×
				// 0.23 = 0.00569.
				UseAdaptiveResolve = AdaptiveShapness > 0.01;
				_adaptive_shapness = Mathf.Lerp(0.2f, 1.5f, AdaptiveShapness);
				AdaptiveGaussian = Mathf.Lerp(0.005f, 0.008f, AdaptiveShapness);
				AdaptiveBoost = 3000f;
			}
private void CreateMaterials()
			{
				if (mat_reproject == null)
					mat_reproject = CreateMaterial("Hidden/CTAAVR_Oculus");
				if (mat_enhance == null)
					mat_enhance = CreateMaterial("Hidden/AdaptiveEnhanceVR_Oculus");
			}
    private static Material CreateMaterial(string shaderName)
		{
			if (string.IsNullOrEmpty(shaderName))
				return null;

			// HideAndDontSave keeps the material out of the hierarchy and scene saves, so
			// OnDisable must destroy it explicitly.
			return new Material(Shader.Find(shaderName)) { hideFlags = HideFlags.HideAndDontSave };
		}
    private static void DestroyMaterial(Material material)
		{
			if (material != null)
			{
				DestroyImmediate(material);
				material = null;
			}
		}
/// <summary>
/// Runs before culling each frame, so the jittered matrix is in place for that frame's render.
/// </summary>
private void OnPreCull()
			{
				JitterCameraProjection();
			}
private void JitterCameraProjection()
			{
				Camera cam = GetComponent<Camera>();
				// Resetting first makes the offset apply to the unjittered matrix; otherwise
				// offsets would pile up frame after frame.
				GetComponent<Camera>().ResetStereoProjectionMatrices();
				Matrix4x4 projection = cam.GetStereoProjectionMatrix(VRCameraEYE);
				float jitterX = haltonSequence[haltonIndex] * jitterScale;
				float jitterY = haltonSequenceSecondary[haltonIndex] * jitterScale;
				// For the first entry, 0.5 × 0.45 = 0.225, and (0.225 × 2 − 1) = −0.55; divided by
				// a 1440-pixel width, this shifts m02 by about −0.00038.
				projection.m02 += (jitterX * 2f - 1f) / GetComponent<Camera>().pixelRect.width;
				projection.m12 += (jitterY * 2f - 1f) / GetComponent<Camera>().pixelRect.height;
				haltonIndex++;
				// Wraps at 16, which matches the length of both offset tables.
				haltonIndex %= 16;
				cam.SetStereoProjectionMatrix(VRCameraEYE, projection);
			}
private void OnDisable() {
  DestroyImmediate(_historyBuffer0);
  _historyBuffer0 = null;
  DestroyImmediate(_stencilBuffer);
  _stencilBuffer = null;
  DestroyImmediate(_historyBuffer1);
  _historyBuffer1 = null;
  DestroyImmediate(_compareTexture);
  _compareTexture = null;
  DestroyMaterial(mat_reproject);
  DestroyMaterial(mat_enhance);
}
private void OnRenderImage(RenderTexture src, RenderTexture dst) {
  SetCTAA_Parameters();
  CreateMaterials();
  // Each target is rebuilt only when it is missing or its size no longer matches the source, for
  // example after a resolution change.
  if (_historyBuffer0 == null || _historyBuffer0.width != src.width || _historyBuffer0.height != src.height)
		{
			DestroyImmediate(_historyBuffer0);
			_historyBuffer0 = new RenderTexture(src.width, src.height, 0, src.format);
			_historyBuffer0.hideFlags = HideFlags.HideAndDontSave;
			_historyBuffer0.filterMode = FilterMode.Trilinear;
			_historyBuffer0.wrapMode = TextureWrapMode.Clamp;
			_historyBuffer0.antiAliasing = src.antiAliasing;
		}
  if (_stencilBuffer == null || _stencilBuffer.width != src.width || _stencilBuffer.height != src.height)
		{
			DestroyImmediate(_stencilBuffer);
			_stencilBuffer = new RenderTexture(src.width, src.height, 0, src.format);
			_stencilBuffer.hideFlags = HideFlags.HideAndDontSave;
			_stencilBuffer.filterMode = FilterMode.Trilinear;
			_stencilBuffer.wrapMode = TextureWrapMode.Clamp;
			_stencilBuffer.antiAliasing = src.antiAliasing;
		}
  if (_historyBuffer1 == null || _historyBuffer1.width != src.width || _historyBuffer1.height != src.height)
		{
			DestroyImmediate(_historyBuffer1);
			_historyBuffer1 = new RenderTexture(src.width, src.height, 0, src.format);
			_historyBuffer1.hideFlags = HideFlags.HideAndDontSave;
			_historyBuffer1.filterMode = FilterMode.Point;
			_historyBuffer1.wrapMode = TextureWrapMode.Clamp;
		}
  if (_compareTexture == null || _compareTexture.width != src.width || _compareTexture.height != src.height)
		{
			DestroyImmediate(_compareTexture);
			_compareTexture = new RenderTexture(src.width, src.height, 0, src.format);
			_compareTexture.hideFlags = HideFlags.HideAndDontSave;
			_compareTexture.filterMode = FilterMode.Point;
			_compareTexture.wrapMode = TextureWrapMode.Clamp;
		}
  if (UseAdaptiveResolve)
			{
				mat_enhance.SetFloat("_DELTAXp", 1f/Screen.width);
				mat_enhance.SetFloat("_DELTAYp", 1f/Screen.height);
				mat_enhance.SetFloat("_Strength", _adaptive_shapness);
				mat_enhance.SetFloat("_DELTAMAXC", AdaptiveGaussian);
				// Uses shader pass 1 of the enhance material. Pixel deltas come from the screen
				// size rather than from src.
				Graphics.Blit(src, _compareTexture, mat_enhance, 1);
			} else {
				Graphics.Blit(src, _compareTexture);
			}
  if (CTAA_Enabled){
			mat_reproject.SetFloat("_RenderPath", _RenderPath);
			if (_firstRender)
				{
					// Runs only on the first CTAA frame after enable; UsePingPong is true then, so
					// this seeded buffer is the one read as _Accum.
					Graphics.Blit(_compareTexture, _historyBuffer0);
					_firstRender = false;
				}

			mat_reproject.SetTexture("_Motion0", _velocity.velocityBuffer);
			mat_reproject.SetFloat("_AdaptiveResolve", AdaptiveBoost);
			float calc_time = _temporalStability;
			mat_reproject.SetVector("_ControlParams", new Vector4(0f, calc_time, 0f, 0f));
			// On alternate frames, history is read from one of _historyBuffer0 and _stencilBuffer
			// and the new result is written to the other. The copy in _historyBuffer1 is what
			// reaches dst.
			if ((bool)UsePingPong)
			{
				mat_reproject.SetTexture("_Accum", _historyBuffer0);
				Graphics.Blit(_compareTexture, _stencilBuffer, mat_reproject);
				Graphics.Blit(_stencilBuffer, _historyBuffer1);
			} else {
				mat_reproject.SetTexture("_Accum", _stencilBuffer);
				Graphics.Blit(_compareTexture, _historyBuffer0, mat_reproject);
				Graphics.Blit(_historyBuffer0, _historyBuffer1);
			}
			Graphics.Blit(_historyBuffer1, dst);
		}else{   
			Graphics.Blit(_compareTexture, dst);
		}
  // Toggled even when CTAA is off, so the alternation continues across frames with CTAA disabled.
  UsePingPong = !UsePingPong;
}
}
