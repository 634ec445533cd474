/*
 * Traces light bounce samples. Each LightSample casts a ray from a light position along a
 * direction, places a sample point just off the surface it hits, and colors that point by the
 * surface's material color, the light color and a distance falloff. CreateSamples builds a pool of
 * samples, and ResetSample readies one before tracing. Surface colors are cached per renderer in a
 * shared static dictionary and stay stale until ClearColorCache is called.
 */
using System.Collections.Generic;
using UnityEngine;

public static class LightSampler
{
	public static LightSampler.LightSample[] CreateSamples(int count)
	{
		LightSampler.LightSample[] array = new LightSampler.LightSample[count];
		for (int i = count - 1; i >= 0; i--)
		{
			array[i] = new LightSampler.LightSample();
		}
		return array;
	}

	public static readonly LightSampler.LightSample[] EmptySamples = new LightSampler.LightSample[0];

	public class LightSample
	{
		public bool IsBounced;
		public Vector3 ResultPosition;
		public Vector3 SamplePosition;
		public Color ResultColor;
		public Color SampleColor;
		private const float SurfaceOffset = 1f;
		private const float ProbeDistance = 2f;
		
		private static RenderTexture sampleRenderTexture;
		private static Texture2D sampleTexture;
		
		private static readonly int ColorPropertyId = Shader.PropertyToID("_Color");
		private static readonly int MainTexPropertyId = Shader.PropertyToID("_MainTex");
		private static readonly Dictionary<Renderer, Color> ColorCache = new Dictionary<Renderer, Color>();

		public void ResetSample(Vector3 position, Vector3 direction)
		{
			this.IsBounced = false;
			this.SamplePosition = position + direction;
			this.SampleColor = Color.white;
		}

		public static void ClearColorCache()
		{
			ColorCache.Clear();
		}

		public void TraceSample(Vector3 position, Vector3 direction, float maxDistance, Color lightColor, int layerMask)
		{
			// The earlier flag is kept so that the Result fields are copied only on a hit that
			// follows a reset or a missed trace.
			bool wasBounced = this.IsBounced;
			this.IsBounced = false;
			RaycastHit raycastHit;
			// The ray reaches only 90% of maxDistance, so the falloff stays at least 0.19: 0.9
			// squared is 0.81, and 1 minus that is 0.19.
			if (Physics.Raycast(position, direction, out raycastHit, maxDistance * 0.9f, layerMask))
			{
				Vector3 point = raycastHit.point;
				Vector3 normal = raycastHit.normal;
				// The origin is nudged off the surface so that the probe rays do not hit the
				// surface they start on.
				Vector3 origin = point + normal * 0.001f;
				float distance = raycastHit.distance;
				// A hit closer than 0.1 leaves the sample unchanged apart from IsBounced being
				// false.
				if (!(distance < 0.1f))
				{
					RaycastHit offsetHit;
					// The sample sits halfway to any obstacle within 2 units along the normal. For
					// example, a wall 1.2 units away gives 0.6.
					if (Physics.Raycast(origin, normal, out offsetHit, ProbeDistance, layerMask))
					{
						this.SamplePosition = point + offsetHit.distance * 0.5f * normal;
					}
					else
					{
						this.SamplePosition = point + SurfaceOffset * normal;
					}
					// If the point overlaps geometry, placement is retried back along the incoming
					// ray. If it still overlaps, the trace gives up with IsBounced false.
					bool flag4 = Physics.CheckSphere(this.SamplePosition, 0.2f, layerMask);
					if (flag4)
					{
						if (Physics.Raycast(origin, -direction, out offsetHit, ProbeDistance, layerMask))
						{
							this.SamplePosition = point - 0.5f * offsetHit.distance * direction;
						}
						else
						{
							this.SamplePosition = point - SurfaceOffset * direction;
						}
						flag4 = Physics.CheckSphere(this.SamplePosition, 0.1f, layerMask);
						if (flag4)
						{
							return;
						}
					}
					// Example: distance 5 with maxDistance 10 gives 0.5, squared is 0.25, so the
					// falloff is 0.75.
					float num = distance / maxDistance;
					num *= num;
					num = 1f - num;
                    this.SampleColor = GetRendererColor(raycastHit.transform.GetComponent<Renderer>());
					// Cubing each channel darkens mid tones, so a value of 0.5 becomes 0.125.
					this.SampleColor.r = this.SampleColor.r * this.SampleColor.r * this.SampleColor.r * lightColor.r * num;
					this.SampleColor.g = this.SampleColor.g * this.SampleColor.g * this.SampleColor.g * lightColor.g * num;
					this.SampleColor.b = this.SampleColor.b * this.SampleColor.b * this.SampleColor.b * lightColor.b * num;
					this.IsBounced = true;
					if (!wasBounced)
					{
						this.ResultColor = this.SampleColor;
						this.ResultPosition = this.SamplePosition;
					}
				}
			}
		}
		
		private static Color GetRendererColor(Renderer renderer)
		{
			// A null renderer returns white and is not cached. Every other result is cached, white
			// fallbacks included.
			if (renderer == null)
			{
				return Color.white;
			}
			Color white;
			if (ColorCache.TryGetValue(renderer, out white))
			{
				return white;
			}
			Material sharedMaterial = renderer.sharedMaterial;
			if (sharedMaterial == null)
			{
				ColorCache.Add(renderer, Color.white);
				return Color.white;
			}
			white = (sharedMaterial.HasProperty(ColorPropertyId) ? sharedMaterial.GetColor(ColorPropertyId) : Color.white);
			if (!sharedMaterial.HasProperty(MainTexPropertyId))
			{
				ColorCache.Add(renderer, white);
				return white;
			}
			Texture texture = sharedMaterial.GetTexture(MainTexPropertyId);
			if (texture == null)
			{
				ColorCache.Add(renderer, white);
				return white;
			}
			if (sampleRenderTexture == null)
			{
				sampleRenderTexture = new RenderTexture(1, 1, 0);
			}
			if (sampleTexture == null)
			{
				sampleTexture = new Texture2D(1, 1);
			}
			// ReadPixels reads from the active render target, so the 1x1 target is made active and
			// the previous one is restored afterwards.
			Graphics.Blit(texture, sampleRenderTexture);
			RenderTexture active = RenderTexture.active;
			RenderTexture.active = sampleRenderTexture;
			sampleTexture.ReadPixels(new Rect(0f, 0f, 1f, 1f), 0, 0, false);
			sampleTexture.Apply();
			RenderTexture.active = active;
			// The material tint is multiplied by the single pixel that Blit wrote.
			white *= sampleTexture.GetPixel(0, 0);
			ColorCache.Add(renderer, white);
			return white;
		}
	}
}
