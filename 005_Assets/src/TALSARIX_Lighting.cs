/*
 * Adds a post-process pass to HDRP that runs after opaque geometry and sky, redrawing the camera
 * image through a hidden shader. Setup creates the material, and Cleanup destroys it. Render and
 * IsActive only proceed while that material exists.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
[Serializable]
[VolumeComponentMenu("Post-processing/TALSARIX Lighting")]
public sealed class TALSARIX_Lighting : CustomPostProcessVolumeComponent, IPostProcessComponent
{
	[Tooltip("Controls the intensity of all additional lighting")]
	public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 5f);

	private const string SHADER = "Hidden/Shader/TALSARIX_Lighting";

	private Material _material;

	public bool IsActive()
	{
		// A null or destroyed material makes the effect report inactive, so it stays off until
		// Setup has run.
		if ((bool)_material)
		{
			return intensity.value > 0f && CameraMaterialHelper.HasLights;
		}
		return false;
	}

	public override void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination)
	{
		if (!(_material == null))
		{
			_material.SetTexture("_InputTexture", source);
			_material.SetFloat("_Intensity", intensity.value);
			CameraMaterialHelper.ApplyLights(camera.camera, _material);
			// Draws a full-screen pass into destination with shader pass 0, using the textures and
			// values set above.
			HDUtils.DrawFullScreen(cmd, _material, destination, null, 0);
		}
	}

	public override void Setup()
	{
		_material = new Material(Shader.Find(SHADER));
	}

	public override CustomPostProcessInjectionPoint injectionPoint => CustomPostProcessInjectionPoint.AfterOpaqueAndSky;

	public override void Cleanup()
	{
		CoreUtils.Destroy(_material);
	}
}
