/*
 * Draws detail instances with GPU instancing. Each layer, or each layer tile, supplies one
 * InstanceBuffer that is handed to a dynamic batcher. It is also tracked by a key from
 * GetHashCode(x, z), so adding again replaces that tile's earlier buffer. Render walks the batches
 * and rebuilds a batch's property block when it is marked dirty, using colors and light probes. It
 * then applies fade and floating-origin values for each submesh, copies matrices into a pooled
 * array and issues one instanced draw. Add, Remove, Render and Dispose all lock on the renderer.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine;
using BrisaFen.Memory;
using BrisaFen.Rendering.Nature;
using BrisaFen.Threading;

namespace BrisaFen.Rendering
{
	public class InstanceRenderer: IInstanceRenderer
	{
		/// <summary>
		/// 1023 is the largest instance count that Graphics.DrawMeshInstanced accepts in one call,
		/// and the pooled arrays are sized to it.
		/// </summary>
		private const int _batchSize = 1023;
		public event System.EventHandler<IInstanceRenderer> Disposed;
		public event System.EventHandler<InstanceBuffer> Finalize;

		public InstanceData Source { get; private set; }
		public RenderSettings RenderSettings { get { return _renderSettings; } }

		private DynamicBatcher _dynamicBatcher;
		private readonly RenderSettings _renderSettings;
		private Dictionary<int, InstanceBuffer> _buffersPerTile = new Dictionary<int, InstanceBuffer>();
		private List<DetailLayer> _temp = new List<DetailLayer>();
		private bool _isDisposed;
		/// <summary>
		/// Static, so every renderer shares the lights and shadow-mask result, which are looked up
		/// once on first use.
		/// </summary>
		private static Light[] _directionalLights = null;
		private static bool? _useShadowMask = null;

		public InstanceRenderer(InstanceData source, RenderSettings renderSettings)
		{
			if (!source.IsValid) throw new System.InvalidOperationException();

			Source = source;
			_renderSettings = renderSettings ?? throw new System.ArgumentNullException("renderSettings");
			_dynamicBatcher = new DynamicBatcher(source.RequiresCPUColors);
		}

		public void Refresh(InstanceData instanceData)
		{
			Source = instanceData;
		}

		public void SetFrame(uint frame)
		{
		}

		public void SetDirty()
		{
		}

		public void Dispose()
		{
			using (new Lock(this))
			{
				// The flag makes a second Dispose a no-op, so the batcher is disposed and the
				// event raised only once.
				if (_isDisposed) return;
				_isDisposed = true;
				_dynamicBatcher.Dispose();
			}

			try
			{
				// Raised outside the lock, and any handler exception is logged instead of thrown.
				Disposed?.Invoke(this, this);
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}

		public void Add(DetailLayer detailLayer)
		{
			Add(detailLayer, -1, -1);
		}

		public void Add(DetailLayer detailLayer, int x, int z)
		{
			if (detailLayer.IsDisposed) return;
			if (detailLayer.InstanceCount == 0) return;
			if (detailLayer.IsCompressed) return;
			
			InstanceBuffer buffer;
			ulong id = InstanceBuffer.NewId();

			// The pair (-1, -1) means the whole layer. Any other pair selects one tile of it.
			if (x == -1 && z == -1)
			{
				buffer = new InstanceBuffer(id, detailLayer.Instances, detailLayer.Colors, 0, detailLayer.InstanceCount);
			}
			else
			{
				ref Tile tile = ref detailLayer[x, z];
				if (tile.InstanceCount == 0) return;
				buffer = new InstanceBuffer(id, new MatrixList(tile.Instances), tile.Colors, 0, tile.InstanceCount);
			}

			using (new Lock(this))
			{
				// The new buffer is added before the tile's earlier buffer is removed, and it then
				// takes over the same key.
				_dynamicBatcher.Add(buffer);

				int id2 = detailLayer.GetHashCode(x, z);
				if (_buffersPerTile.TryGetValue(id2, out InstanceBuffer old))
				{
					_dynamicBatcher.Remove(old);
					_buffersPerTile.Remove(id2);
				}
				_buffersPerTile.Add(id2, buffer);
			}
		}
		
		public void Remove(DetailLayer detailLayer, int x, int z)
		{
			using (new Lock(this))
			{
				int id = detailLayer.GetHashCode(x, z);
				if (_buffersPerTile.TryGetValue(id, out InstanceBuffer old))
				{
					_dynamicBatcher.Remove(old);
					_buffersPerTile.Remove(id);
				}
			}
		}

		public void Remove(DetailLayer detailLayer)
		{
			Remove(detailLayer, -1, -1);
		}

		public virtual void Render(Camera camera, Plane[] planes, float cullDistance, bool useCache, out int instancesRendered, out int instancesCulled, out int batchesRendered)
		{
			using (new Lock(this))
			{
				// Outputs are zeroed first, so they are assigned even when a check below throws or
				// returns early.
				batchesRendered = 0;
				instancesRendered = 0;
				instancesCulled = 0;
	
				if (camera == null) throw new System.ArgumentNullException();
				if (!Source.IsValid) throw new System.InvalidOperationException();
				if (Source.Mesh == null) return;
	
				for (int h = 0; h < _dynamicBatcher.Count; h++)
				{
					DynamicBatch batch = _dynamicBatcher[h];
					if (batch.InstanceCount == 0) continue;
					batch.MergedInstances.MergedInstances.Defragment();
					batch.MergedColors?.Defragment();
	
					if (batch.Properties == null) batch.Properties = new MaterialPropertyBlock();
					batch.Properties.SetFloat("_EnableLightLayers", 0f);
	
					// The property block is rebuilt only when it is dirty and there are colors or
					// light probes to write, and then the flag is cleared.
					if (batch.PropertiesAreDirty && HasProperties(batch))
					{
						batch.PropertiesAreDirty = false;
						batch.Properties.Clear();
						if (batch.MergedColors != null && batch.MergedColors.Count > 0)
						{
							SetColors(
								batch.Properties,
								batch.MergedColors.Buffer,
								batch.InstanceCount);
						}
	
						if (Source.LightProbes)
						{
							SampleLightProbes(
								batch.Properties,
								batch.MergedInstances.MergedInstances.Buffer,
								batch.InstanceCount);
						}
					}
	
					// Taking the smaller count keeps both the materials array and the mesh
					// submeshes in range.
					int submeshCount = Mathf.Min(Source.Materials.Length, Source.Mesh.subMeshCount);
					for (int submesh = 0; submesh < submeshCount; submesh++)
					{
						// Instanced drawing needs a material with instancing enabled, so other
						// materials are skipped.
						if (Source.Materials[submesh] == null || !Source.Materials[submesh].enableInstancing) continue;
	
						if (MaterialSupportsFade(Source.Materials[submesh]))
							CalculateAndApplyFade(Source.Materials[submesh], batch.Properties, cullDistance);
	
						if (NatureRenderer.FloatingOriginX != 0 || NatureRenderer.FloatingOriginZ != 0)
						{
							// A missing or zero spread becomes 1, which avoids a division by zero.
							// For example, a spread of 2 gives a wrap range of 128.
							double varySpread = Source.Materials[submesh].HasProperty("_ColorVariationSpread") ? Source.Materials[submesh].GetFloat("_ColorVariationSpread") : 1;
							if (varySpread == 0) varySpread = 1;
							batch.Properties.SetVector(
								"_FloatingOriginOffset_Color",
								new Vector4(
									Wrap(NatureRenderer.FloatingOriginX, 256 / varySpread),
									Wrap(NatureRenderer.FloatingOriginZ, 256 / varySpread),
									0, 0));
						}
	
						int instanceCount = batch.InstanceCount;
						batchesRendered++;
						instancesRendered += instanceCount;
	
						Matrix4x4[] matrices = MemoryPool.Shared.AllocArray<Matrix4x4>(_batchSize, false);
						try
						{
							try
							{
								NativeArray<Matrix4x4> instances = batch.MergedInstances.MergedInstances.Buffer;
								(instances).Copy(0, matrices, 0, instanceCount);
								Graphics.DrawMeshInstanced(
									Source.Mesh, submesh, Source.Materials[submesh],
									matrices, instanceCount,
									batch.Properties,
									Source.ShadowCasting, Source.ReceiveShadow, Source.Layer, camera,
									Source.LightProbes ? UnityEngine.Rendering.LightProbeUsage.CustomProvided : UnityEngine.Rendering.LightProbeUsage.Off);
							}
							catch (System.InvalidOperationException) { }
						} 
						finally
						{
							MemoryPool.Shared.Free(matrices);
						}
					}
				}
			}
		}

		private bool HasProperties(DynamicBatch batch)
		{
			return batch.MergedColors != null || Source.LightProbes;
		}

		private bool IsShadowMaskEnabled(Light light)
		{
			var bakingOutput = light.bakingOutput;
			return (bakingOutput.lightmapBakeType == LightmapBakeType.Mixed) && (bakingOutput.mixedLightingMode == MixedLightingMode.Shadowmask);
		}

		private bool IsShadowMaskEnabled(Light[] lights)
		{
			foreach (var light in lights)
			{
				if (light != null && IsShadowMaskEnabled(light))
					return true;
			}
			return false;
		}

		private Light[] FindLights()
		{
			if (_directionalLights == null)
				_directionalLights = Object.FindObjectsOfType<Light>().Where(l => l.type == LightType.Directional).ToArray();
			return _directionalLights;
		}

		private void SampleLightProbes(MaterialPropertyBlock properties, NativeArray<Matrix4x4> instances, int instancesCount)
		{
			Vector3[] _lightProbePositions = MemoryPool.Shared.AllocArray<Vector3>(_batchSize, false);
			UnityEngine.Rendering.SphericalHarmonicsL2[] _lightProbeSH = Source.LightProbes ? MemoryPool.Shared.AllocArray<UnityEngine.Rendering.SphericalHarmonicsL2>(_batchSize, false) : null;

			if (!_useShadowMask.HasValue) _useShadowMask = IsShadowMaskEnabled(FindLights());
			// Occlusion probes are computed only when a baked directional light uses mixed
			// shadowmask lighting. Otherwise null is passed and nothing is copied.
			Vector4[] _occlusionProbes = _useShadowMask.Value ? MemoryPool.Shared.AllocArray<Vector4>(_batchSize, false) : null;

			// Column 3 of each instance matrix is its translation, which is used as the probe
			// sample position.
			for (int i = 0; i < instancesCount; i++) _lightProbePositions[i] = (Vector3)instances[i].GetColumn(3);
			LightProbes.CalculateInterpolatedLightAndOcclusionProbes(_lightProbePositions, _lightProbeSH, _occlusionProbes);

			if (_lightProbeSH != null) properties.CopySHCoefficientArraysFrom(_lightProbeSH);
			if (_occlusionProbes != null) properties.CopyProbeOcclusionArrayFrom(_occlusionProbes);

			MemoryPool.Shared.Free(_lightProbePositions);
			if (_lightProbeSH != null) MemoryPool.Shared.Free(_lightProbeSH);
			if (_occlusionProbes != null) MemoryPool.Shared.Free(_occlusionProbes);
		}

		private void SetColors(MaterialPropertyBlock properties, NativeArray<Vector4> colors, int count)
		{
			// The count is clamped to the buffer length. For example, a count of 1500 with 1200
			// colors uses 1200.
			if (!(count < colors.Length)) count = colors.Length;

			Vector4[] c;
			switch (Source.Color)
			{
				case InstanceData.ColorType.Color:
					{
						c = MemoryPool.Shared.AllocArray<Vector4>(count, false);
						((NativeArray<Vector4>)colors).Copy(0, c, 0, count);
						properties.SetVectorArray("_Color", c);
						MemoryPool.Shared.Free(c);
					} break;

				case InstanceData.ColorType.HSV:
					{
						// For the HSV type, each color's x, y and z are split into three separate
						// float arrays.
						float[]
						h = MemoryPool.Shared.AllocArray<float>(_batchSize, false, false),
						s = MemoryPool.Shared.AllocArray<float>(_batchSize, false, false),
						v = MemoryPool.Shared.AllocArray<float>(_batchSize, false, false);

						for (int i = 0; i < count; i++)
						{
							h[i] = colors[i].x;
							s[i] = colors[i].y;
							v[i] = colors[i].z;
						}

						properties.SetFloatArray("_Hue", h);
						properties.SetFloatArray("_Saturation", s);
						properties.SetFloatArray("_Lightness", v);

						MemoryPool.Shared.Free(h);
						MemoryPool.Shared.Free(s);
						MemoryPool.Shared.Free(v);
					}
					break;

				case InstanceData.ColorType.Tint:
					{
						c = MemoryPool.Shared.AllocArray<Vector4>(count, false);
						((NativeArray<Vector4>)colors).Copy(0, c, 0, count);
						properties.SetVectorArray("_Tint", c);
						MemoryPool.Shared.Free(c);
					} break;
			}
		}

		private bool MaterialSupportsFade(Material material)
		{
			return material.HasProperty("_ScaleFade");
		}

		private bool CanControlFade(Material material)
		{
			// Materials without this property can always be controlled. Materials with it only
			// when the value is exactly 1.
			if (material.HasProperty("_NatureRendererDistanceControl"))
			{
				return material.GetFloat("_NatureRendererDistanceControl") == 1;
			}
			return true;
		}

		private void CalculateAndApplyFade(Material material, MaterialPropertyBlock propertyBlock, float cullDistance)
		{
			if (CanControlFade(material))
			{
				Vector2 fade = material.GetVector("_ScaleFade");
				fade = CalculateFade(fade, cullDistance);
				propertyBlock.SetVector("_ScaleFade", fade);
			}
		}

		private Vector2 CalculateFade(Vector2 currentFade, float cullDistance)
		{
			// The effective limit is the smaller of the given cull distance and the source's far
			// cull distance.
			float min = Mathf.Min(cullDistance, Source.FarCullDistance);
			// For example, with a fade of (40, 10) and a limit of 80, y becomes 40. With a limit
			// of 30, the fade becomes (30, 0.01), keeping y above zero.
			if (min <= currentFade.x)
			{
				currentFade.x = min;
				currentFade.y = 0.01f;
			}
			else currentFade.y = min - currentFade.x;
			return currentFade;
		}

		private float Wrap(double value, double range)
		{
			while (value > range) value -= range;
			while (value < range) value += range;
			return (float)value;
		}

		[System.Diagnostics.Conditional("VDC_DEV")]
		private void BeginProfilerSample(string name)
		{

		}

		[System.Diagnostics.Conditional("VDC_DEV")]
		private void EndProfilerSample()
		{

		}
	}
}
