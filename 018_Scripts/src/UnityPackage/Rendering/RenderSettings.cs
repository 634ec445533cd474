/*
 * Plain mutable settings for detail distance, density falloff, compression and shadow splitting.
 */
using UnityEngine;

namespace BrisaFen.Rendering
{
	public class RenderSettings
	{
		public float DetailRenderingDistance = 0;
		public Vector2 DensityDistance;
		public float ReduceDensityAmount = 0;
		public Vector3 CompressionRange;
		public Vector3 CompressionBase;

		public bool SplitShadows = false;
		public float ShadowDistance = 0;
	}
}
