/*
 * Holds one serializable set of colour-grading values and writes them onto the shared
 * VolumeManager singleton when ApplyColorVariant is called.
 */
using System;

namespace WelmeTor.UnityApp.Simulation
{
	[Serializable]
	public class GraphicData
	{
		public string name;

		public float temperature;

		public float saturate;

		public float contrast;

		public float postExposure;

		public void ApplyColorVariant()
		{
			VolumeManager.Instance.Temperature = temperature;
			VolumeManager.Instance.Saturation = saturate;
			VolumeManager.Instance.Contrast = contrast;
			VolumeManager.Instance.PostExposure = postExposure;
		}
	}
}
