/*
 * Adds temporal anti-aliasing to HDRP as a custom post-process that runs before the built-in
 * post-processing, followed by a sharpening pass. Setup builds materials from shaders looked up by
 * name. Each Render call pushes the volume settings into those materials and creates three
 * half-float screen targets on first use. It then blends the current frame with the previous
 * result using two history buffers that swap roles every frame. Cleanup destroys the materials and
 * releases the targets.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

[System.Serializable, VolumeComponentMenu("Post-processing/Custom/CTAA_HDRP")]
public sealed class CTAA_HDRP : CustomPostProcessVolumeComponent, IPostProcessComponent {
	[Tooltip("Number of Frames to blend for Anti-Aliasing")]
	public ClampedIntParameter TemporalStability = new ClampedIntParameter(8, 3, 32, true);
	[Tooltip("CTAA Response to High Dynamic Range Pixels")]
	public ClampedFloatParameter HDRResponse = new ClampedFloatParameter(2.9f, 0.1f, 16.0f, true);
	[Tooltip("CTAA Geometric Edge Rounding")]
	public ClampedFloatParameter EdgeResponse = new ClampedFloatParameter(3.3f, 0, 16.0f, true);
	[Tooltip("After CTAA Sharpness")]
	public ClampedFloatParameter Sharpness = new ClampedFloatParameter(0.13f, 0, 1.0f, true);
	[Tooltip("Eliminates subpixel Shimmer- WARNING ONLY USE FOR CAMERA MOVEMENT SCENES ONLY")]
	public BoolParameter EnableAntiFlicker = new BoolParameter(false);
	Material Enhance_Material;
	Material m_Material;
	Material m_MaterialColorCopy;
	/// <summary>
	/// The two history buffers take turns: each frame one is read as _Accum and the other receives
	/// the new blend.
	/// </summary>
	RTHandle rtAccum0;
	RTHandle rtAccum1;
	RTHandle txaaOut;
	/// <summary>
	/// swap picks which history buffer gets written and flips at the end of every Render;
	/// firstFrame makes the first call seed the history.
	/// </summary>
	bool swap;
	bool firstFrame;
	public override void Cleanup () {
		CoreUtils.Destroy (m_Material);
		CoreUtils.Destroy (m_MaterialColorCopy);
		CoreUtils.Destroy (Enhance_Material);
		RTHandles.Release (rtAccum0);
		RTHandles.Release (rtAccum1);
		RTHandles.Release (txaaOut);
	}
	public override CustomPostProcessInjectionPoint injectionPoint {
		get {
			return CustomPostProcessInjectionPoint.BeforePostProcess;
		}
	}
	public override void Render (CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination) {
		// Without the main material, Render returns before drawing anything into destination.
		if (m_Material == null) {
			return;
		}
		m_Material.SetFloat ("_TemporalStability", (float) TemporalStability.value);
		m_Material.SetFloat ("_HDRResponse", HDRResponse.value);
		m_Material.SetFloat ("_EdgeResponse", EdgeResponse.value);
		// The bool is passed as 0 or 1 because the shader reads it through SetFloat.
		m_Material.SetFloat ("_EnableAntiFlicker", (float) ((!EnableAntiFlicker.value) ? 0 : 1));
		Enhance_Material.SetFloat ("_Sharpness", Sharpness.value);
		if (m_MaterialColorCopy == null) {
			return;
		}
		if (null == rtAccum0) {
			// Vector2.one sizes the target at full camera resolution, and the 16-bit float format
			// keeps HDR values above 1. Each target is allocated once and reused.
			rtAccum0 = RTHandles.Alloc (Vector2.one, TextureXR.slices, DepthBits.None, UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_SFloat, FilterMode.Point, TextureWrapMode.Repeat, TextureXR.dimension, false, false, true, false, 1, 0f, MSAASamples.None, false, true, RenderTextureMemoryless.None, "Color Copy0");
		}
		if (null == rtAccum1) {
			rtAccum1 = RTHandles.Alloc (Vector2.one, TextureXR.slices, DepthBits.None, UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_SFloat, FilterMode.Point, TextureWrapMode.Repeat, TextureXR.dimension, false, false, true, false, 1, 0f, MSAASamples.None, false, true, RenderTextureMemoryless.None, "Color Copy1");
		}
		if (null == txaaOut) {
			txaaOut = RTHandles.Alloc (Vector2.one, TextureXR.slices, DepthBits.None, UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_SFloat, FilterMode.Point, TextureWrapMode.Repeat, TextureXR.dimension, false, false, true, false, 1, 0f, MSAASamples.None, false, true, RenderTextureMemoryless.None, "Color Copy2");
		}
		// Copies the source into rtAccum0 so the first blend reads a real history instead of an
		// empty texture.
		if (firstFrame) {
			HDUtils.BlitCameraTexture (cmd, source, rtAccum0);
			firstFrame = false;
		}
		// First call with swap true: read rtAccum0, write rtAccum1. Second call: read rtAccum1,
		// write rtAccum0, and so on.
		if (swap) {
			m_Material.SetTexture ("_InputTexture", source);
			m_Material.SetTexture ("_Accum", rtAccum0);
			HDUtils.DrawFullScreen (cmd, m_Material, rtAccum1);
			HDUtils.BlitCameraTexture (cmd, rtAccum1, txaaOut);
		} else {
			m_Material.SetTexture ("_InputTexture", source);
			m_Material.SetTexture ("_Accum", rtAccum1);
			HDUtils.DrawFullScreen (cmd, m_Material, rtAccum0);
			HDUtils.BlitCameraTexture (cmd, rtAccum0, txaaOut);
		}
		Enhance_Material.SetTexture ("_InputTexture", txaaOut);
		HDUtils.DrawFullScreen (cmd, Enhance_Material, destination);
		swap = !swap;
	}
	public override void Setup () {
		if (Shader.Find ("Hidden/Shader/CTAAHDRP") != null) {
			m_Material = new Material (Shader.Find ("Hidden/Shader/CTAAHDRP"));
		}
		if (Shader.Find ("Hidden/Shader/Compose") != null) {
			m_MaterialColorCopy = new Material (Shader.Find ("Hidden/Shader/Compose"));
		}
		if (Shader.Find ("Hidden/Shader/Enhance") != null) {
			Enhance_Material = new Material (Shader.Find ("Hidden/Shader/Enhance"));
		}
		// Starting with swap true matches the seeding above, since that path reads rtAccum0 first.
		swap = true;
		firstFrame = true;
	}
	/// <summary>
	/// Reports active whenever the main shader was found, whatever the parameter values are.
	/// </summary>
	public bool IsActive () {
		return (m_Material != null);
	}
}
