/*
 * Groups the six per-renderer properties of one mesh and turns them into InstanceData. Refresh
 * refreshes each property in array order and folds its hash into a RandomHash seeded from the
 * renderer's instance ID and the detail index. If the result differs from the stored Hash, the
 * mesh is marked for rebuild even when no property reported itself dirty.
 */
using System;
using UnityEngine;

namespace BrisaFen.Rendering.Nature {
	public class TerrainDetailMesh {
		private MeshProperty[] _properties = new MeshProperty[] {
			new MeshShadowCasting(),
			new MeshLayer(),
			new MeshBounds(),
			new MeshData(),
			new MeshMaterial(),
			new MeshLightProbes(),
		};

		public bool IsDirty { get; private set; }
		public bool RequiresRebuild { get; private set; }
		public int Hash { get; private set; }

		public void Dispose() {
			foreach (var property in _properties) {
				property.Dispose();
			}
		}

		public T GetProperty<T>() where T : MeshProperty {
			foreach (var property in _properties) {
				if (property is T prop)
					return prop;
			}

			throw new NullReferenceException($"Detail Mesh does not have property of type {typeof(T)}");
		}

		public void Refresh(TerrainDetail terrainDetail, TerrainDetailLod lod, MeshRenderer meshRenderer, TerrainDetail.Settings settings) {
			IsDirty = false;
			RequiresRebuild = false;

			// Seeding with the renderer ID and the detail index makes the same property values
			// give different hashes on different renderers or layers.
			var hash = new RandomHash(17 + meshRenderer.GetInstanceID());
			hash = hash.Combine(terrainDetail.Index * 13);

			foreach (var property in _properties) {
				property.Refresh(terrainDetail, meshRenderer, settings);
				hash = hash.Combine(property.Hash);

				if (property.IsDirty) {
					IsDirty = true;
					if (property.RequiresRebuild) {
						RequiresRebuild = true;
					}
				}
			}

			// The stored Hash starts at 0, so the first refresh normally marks a rebuild.
			if (hash.Value != Hash) {
				Hash = hash.Value;
				IsDirty = true;
				RequiresRebuild = true;
			}
		}

		public InstanceData ToInstanceData(TerrainDetail detail, TerrainDetailLod lod) {
			var meshData = GetProperty<MeshData>();
			var meshMaterial = GetProperty<MeshMaterial>();
			var meshBounds = GetProperty<MeshBounds>();
			// The last LOD's cull distance is the farthest distance at which this detail draws.
			var largestCullDistance = detail.Lods[detail.Lods.Length - 1].GetProperty<LodCullDistance>();
			var lodCullDistance = lod.GetProperty<LodCullDistance>();
			var meshShadowCasting = GetProperty<MeshShadowCasting>();
			var meshLayer = GetProperty<MeshLayer>();
			var meshLightProbes = GetProperty<MeshLightProbes>();

			var data = new InstanceData(
				meshData.Mesh,
				meshMaterial.Materials,
				meshBounds.Bounds,
				new Vector2(lod.Index > 0 ? detail.Lods[lod.Index - 1].GetProperty<LodCullDistance>().CullDistance : 0, lodCullDistance.CullDistance),
				largestCullDistance.CullDistance,
				lod.Index,
				meshShadowCasting.ShadowCastingMode,
				meshShadowCasting.ReceiveShadows,
				meshMaterial.ColorMethods[0],
				meshMaterial.RequiresCpuColor,
				meshLayer.Layer,
				detail.IndexOfLod(lod) == detail.Lods.Length - 1,
				meshLightProbes.SampleLightProbes);

			return (data);
		}
	}
}
