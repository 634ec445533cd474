/*
 * Holds one serializable quality preset; ApplyPresetVariant copies its illumination, reflection
 * and shadow settings onto the VolumeManager singleton.
 */
using System;

namespace WelmeTor.UnityApp.Simulation
{
	[Serializable]
	public class GraphicQuality
	{
		public string name;

		public int antiAliasingType;

		public int GiEnabled;

		public int SsrEnabled;

		public int giQuality;

		public int shadowQuality;

		public float shadowDistance;

		/// <summary>
		/// Copies five of the fields; name and antiAliasingType are not passed on by this method.
		/// </summary>
		public void ApplyPresetVariant()
		{
			VolumeManager.Instance.GlobalIlluminationEnabled = GiEnabled;
			VolumeManager.Instance.ScreenSpaceReflectionEnabled = SsrEnabled;
			VolumeManager.Instance.GiQuality = giQuality;
			VolumeManager.Instance.DirectionalShadowLevel = shadowQuality;
			VolumeManager.Instance.ShadowDistance = shadowDistance;
		}
	}
}
