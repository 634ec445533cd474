/*
 * Builds the renderable detail layers of one grid cell from its terrain data. RequestData blocks
 * until the heightmap, supported-layer list and detail maps for the cell have all answered, then
 * passes the task to a callback. Build then checks cancellation, disposal and stream-out distance,
 * resizes the cell's layer array to the current detail map count, and rebuilds each dirty layer.
 * Each layer is spawned into a pooled matrix buffer, turned into a new DetailLayer and swapped
 * into the cell under its DetailLayersLock. The cell's bounds are recomputed whenever a layer was
 * replaced.
 */
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Collections;

using Unity.Jobs;
using BrisaFen.ShaderX;
using BrisaFen.Nature;
using BrisaFen.Rendering.Nature.Profiling;
using BrisaFen.Rendering.Nature.Spawning;
using BrisaFen.Memory;
using BrisaFen.Rendering.Nature.Streaming;
using BrisaFen.Threading;

namespace BrisaFen.Rendering.Nature
{
	public class BuildTask : IDisposable
	{
		public readonly BuildSettings BuildSettings;
		public readonly Streaming.StreamSettings StreamSettings;
		public readonly Grid Owner;
		public readonly TerrainData TerrainData;
		public readonly Streaming.CellStreamer CellStreamer;
		public readonly Cell Cell;
		public readonly TerrainRect CellLocalBounds;
		/// <summary>
		/// One flag per detail map; null means every layer is rebuilt, as the private Build treats
		/// it.
		/// </summary>
		public bool[] DirtyLayers;

		public BuildTask(Grid owner, TerrainData terrainData, Streaming.CellStreamer cellStreamer, Cell cell, bool[] dirtyLayers, BuildSettings buildSettings, Streaming.StreamSettings streamSettings)
		{
			this.CellStreamer = cellStreamer;
			this.Owner = owner;
			this.TerrainData = terrainData;
			this.Cell = cell;
			this.CellLocalBounds = cell.LocalBounds;
			this.DirtyLayers = dirtyLayers;
			this.BuildSettings = buildSettings;
			this.StreamSettings = streamSettings;
		}

		/// <summary>
		/// Merges another request for the same work into this one. A null array in other marks all
		/// layers dirty, so the merged task becomes a full rebuild. Otherwise each layer flagged in
		/// other is set here, for example {F,T,F} merged with {T,F,F} gives {T,T,F}.
		/// </summary>
		public BuildTask Combine(BuildTask other)
		{
			if (other.DirtyLayers == null)
				this.DirtyLayers = null;
			else
			{
				for (int i = 0; i < other.DirtyLayers.Length; i++)
					if (other.DirtyLayers[i])
					{
						if (this.DirtyLayers == null)
							this.DirtyLayers = new bool[other.DirtyLayers.Length];
						this.DirtyLayers[i] = true;
					}
			}
			return this;
		}

		/// <summary>
		/// The detail map rect is rounded outward to cover the bounds and converted back to terrain
		/// space. The heightmap rect is then derived from that snapped rect, so both maps cover the
		/// same aligned area.
		/// </summary>
		public static void GetTerrainDataRects(TerrainData terrainData, in TerrainRect bounds, out TerrainRect terrainRect, out DetailmapRect detailmapRect, out HeightmapRect heightmapRect)
		{
			detailmapRect = new DetailmapRect(bounds, terrainData, DetailmapRect.RoundingMethod.Cover);
			terrainRect = detailmapRect.ToTerrainRect(terrainData);
			heightmapRect = new HeightmapRect(terrainRect, terrainData, HeightmapRect.RoundingMethod.Cover, 2);
		}

		public void RequestData(Action<BuildTask, CancellationToken> callback, CancellationToken cancellationToken)
		{
			GetTerrainDataRects(this.TerrainData, in this.Cell.LocalBounds, out var terrainRect, out var detailmapRect, out var heightmapRect);

			// The hash depends only on the cell's X and Z, so it keys all requests for this cell.
			int cellHash = this.Cell.GetHashCode();

			bool receivedHeightmap = false;
			bool receivedAlphamaps = false;
			bool receivedDetailmaps = false;

			// The heightmap and detail map requests are only issued from inside this callback, so
			// the wait below cannot end before supported layers arrive.
			this.TerrainData.RequestSupportedLayers(cellHash, detailmapRect, (int[] supportedLayers) =>
			{
				this.TerrainData.RequestHeightmap(cellHash, heightmapRect, (float[,] result) => { receivedHeightmap = true; });

				receivedAlphamaps = true;
				if (supportedLayers.Length == 0)
				{
					receivedDetailmaps = true;
				}
				else
				{
					// Counts detail map replies; the flag is set once every supported layer has
					// answered.
					int receivedDetailLayers = 0;

					for (int i = 0; i < supportedLayers.Length; i++)
						this.TerrainData.RequestDetailmap(supportedLayers[i], cellHash, detailmapRect, (int[,] result) =>
						{
							receivedDetailLayers++;
							if (receivedDetailLayers >= supportedLayers.Length)
							{
								receivedDetailmaps = true;
							}
						});
				}

			});

			// Each pass sleeps 2 ms and subtracts 2, so the wait gives up after 500 passes, about
			// one second of sleeping.
			int timeoutCounter = 1000;
			while ((!(receivedDetailmaps && receivedHeightmap)) || !receivedAlphamaps)
			{
				timeoutCounter -= 2;
				if (timeoutCounter <= 0)
				{
					throw new System.TimeoutException("Loading terrain data took too long. This can happen in the editor if the scene/game view is not updated.");
				}
				Thread.Sleep(2);
			}

			callback.Invoke(this, cancellationToken);
		}


		public void Dispose()
		{
		}

		/// <summary>
		/// Returns the number of layers replaced, or -1 when the task was cancelled, its cell,
		/// owner or terrain data is missing or disposed, or the cell is streamed out.
		/// </summary>
		public int Build(CancellationToken cancellationToken)
		{
			if (cancellationToken.IsCancellationRequested)
			{
				return -1;
			}

			if ((this.Cell == null) || (this.TerrainData == null) || (this.Owner == null))
				return -1;

			if (this.Cell.IsDisposed || this.Owner.IsDisposed || this.TerrainData.IsDisposed)
				return -1;

			if (this.StreamSettings.Stream && this.CellStreamer != null)
			{
				var distance = this.CellStreamer.GetDistanceToCamera(this.Cell.X, this.Cell.Z, true);

				// The distance is compared with the squared StreamOutDistance, so a setting of 100
				// skips cells farther than 10000 in the units GetDistanceToCamera returns.
				if (distance > this.StreamSettings.StreamOutDistance * this.StreamSettings.StreamOutDistance)
				{
					return -1;
				}
			}
			
			try
			{
				ValidateDetailLayers(this.Cell, this.TerrainData.Detailmaps);
				return Build(cancellationToken, this.Cell, this.DirtyLayers, this.TerrainData.Density);
			}
			catch (NullReferenceException)
			{
				if (this.TerrainData == null || this.Cell == null)
				{
					return -1;
				}
				else
				{
					return -1;
				}
			}
		}

		/// <summary>
		/// When the detail map count has changed, every old layer and its pending replacement is
		/// disposed. The cell then gets an empty array of the new length, so layer indices match
		/// the detail maps again.
		/// </summary>
		private void ValidateDetailLayers(Cell cell, Detailmap[] detailmaps)
		{
			using (new Lock(cell.DetailLayersLock, ref cell.DetailLayersLockOwner, Cell.LockIDs.ValidateDetailLayers, Cell.LockIDs.NameLookup))
			{
				if (cell.DetailLayers.Length != detailmaps.Length)
				{
					foreach (var layer in cell.DetailLayers)
						if (layer != null)
						{
							layer.Replacement?.Dispose();
							layer.Dispose();
						}
					cell.SetDetailLayers(new DetailLayer[detailmaps.Length]);
				}
			}
		}

		private int Build(CancellationToken cancellationToken, Cell cell, bool[] dirtyLayers, float density)
		{
			int redrawCount = 0;

			for (int layer = 0; layer < this.TerrainData.Detailmaps.Length; layer++)
			{
				// Cancellation is checked before each layer; layers already swapped in stay in
				// place when -1 is returned.
				if (cancellationToken.IsCancellationRequested)
				{
					return -1;
				}

				if (dirtyLayers == null || dirtyLayers[layer])
				{
					ProfilerSampleScope.Begin("Build Detail Layer");

					DetailLayer detailLayer = BuildDetailLayer(cell, layer);

					if (detailLayer != null)
					{
						// A layer the cell refuses is never published, so it is disposed here.
						if (ReplaceDetailLayer(cell, layer, detailLayer, cancellationToken))
							redrawCount++;
						else
						{
							detailLayer.Dispose();
						}
					}

					ProfilerSampleScope.End();
				}
			}

			if (redrawCount > 0)
				cell.RecalculateBounds();

			return redrawCount;
		}

		/// <summary>
		/// The lock covers only the index check; spawning runs without it. The method returns null
		/// when the cell no longer has a slot for this layer.
		/// </summary>
		DetailLayer BuildDetailLayer(Cell cell, int layer)
		{
			using (new Lock(cell.DetailLayersLock, ref cell.DetailLayersLockOwner, Cell.LockIDs.BuildDetailLayer, Cell.LockIDs.NameLookup))
			{
				if (cell.DetailLayers == null || (layer >= cell.DetailLayers.Length))
					return null;
			}
			TerrainDetail detail = this.TerrainData.DetailPrototypes[layer];
			DetailLayer	detailLayer = DetailLayerPool.Global.Create(detail, cell, detail.SupportsIndirectInstancing && this.BuildSettings.Compress);

			// Details without their own spawner fall back to a default Spawner for the same
			// detail.
			ISpawner spawner = detailLayer.Detail.Spawner ?? new Spawner(detailLayer.Detail);
			var result = default(SpawnResult);
			try
			{
				result.Bounds = (Bounds)cell.LocalBounds;
				result.Count = 0;
				result.Instances = MemoryPool.Shared.AllocNative<Matrix4x4>(spawner.GetCapacity(this.TerrainData, CellLocalBounds), false);

				spawner.Spawn(this.TerrainData, CellLocalBounds, ref result);

				if (result.Count > 0)
					AddInstancesToLayer(result, detailLayer);
			}
			catch (TerrainDataDisposedException)
			{
				detailLayer?.Dispose();
				detailLayer = null;
				// A terrain disposed mid-spawn means the data changed underneath the build, so the
				// half-built layer is dropped and the error is reported as a timeout.
				throw new System.TimeoutException("Building the detail layer took too long and the terrain data is out of date. This can happen when editing the terrain multiple times without waiting for the terrain to refresh.");
			}
			finally
			{
				// The instance buffer is pooled and freed here on every path; AddInstancesToLayer
				// has already copied from it by then.
				if (result.Instances.IsCreated)
					MemoryPool.Shared.Free(ref result.Instances);
			}
			return detailLayer;
		}

		/// <summary>
		/// Spawned matrices are local to the terrain. Uncompressed layers get them moved into world
		/// space in place, while compressed layers keep local matrices and receive the terrain
		/// translation separately.
		/// </summary>
		private void AddInstancesToLayer(in SpawnResult result, DetailLayer detailLayer)
		{
			int count = result.Count;
			var instances = result.Instances;
			var bounds = result.Bounds;
			bounds.center += this.TerrainData.Position;
			var terrainTranslationMatrix = Matrix4x4.Translate(this.TerrainData.Position);

			if (!detailLayer.IsCompressed)
			{
				for (int i = 0; i < count; i++)
					instances[i] = terrainTranslationMatrix * instances[i];
			}

			ProfilerSampleScope.Begin("Add Instances");

			// Color
			var colors = default(NativeArray<Vector4>);
			if (detailLayer.RequiresCpuColor)
			{
				colors = MemoryPool.Shared.AllocNative<Vector4>(count, false);

				DetailColor detailColor = detailLayer.Detail.GetProperty<DetailColor>();
				DetailNoiseSpread noiseSpread = detailLayer.Detail.GetProperty<DetailNoiseSpread>();

				for (int i = 0; i < count; i++)
					colors[i] = CalculateColor(instances[i].GetColumn(3), detailColor, noiseSpread);
			}

			// Instances
			if (detailLayer.IsCompressed)
			{
				var compressedInstances = MemoryPool.Shared.AllocNative<CompressedMatrix>(count, false);

				// Compression works on local positions around the zero origin, bounded by
				// CompressionRange from the build settings.
				CompressedMatrix.Compress(instances, compressedInstances, count, Vector3.zero, this.BuildSettings.CompressionRange);

				detailLayer.AddInstances(compressedInstances, instances, colors, count, terrainTranslationMatrix);
				MemoryPool.Shared.Free(ref compressedInstances);
			}
			else
			{
				detailLayer.AddInstances(instances, colors, count, terrainTranslationMatrix);
			}
			detailLayer.RecalculateBounds(bounds);

			if (colors.IsCreated)
				MemoryPool.Shared.Free(ref colors);

			ProfilerSampleScope.End();
		}

		/// <summary>
		/// Returns false when the task was cancelled, the cell was disposed or the slot no longer
		/// exists; the caller must then dispose the layer. An occupied slot is handed the new layer
		/// through Replace instead of being overwritten.
		/// </summary>
		private bool ReplaceDetailLayer(Cell cell, int layer, DetailLayer detailLayer, CancellationToken cancellationToken)
		{
			using (new Lock(cell.DetailLayersLock, ref cell.DetailLayersLockOwner, Cell.LockIDs.ReplaceDetailLayer, Cell.LockIDs.NameLookup))
			{
				if (cancellationToken.IsCancellationRequested)
					return false;

				if (cell.IsDisposed)
					return false;

				if (layer >= cell.DetailLayers.Length)
					return false;

				// The layer's data is locked before the renderer can reach it through the cell.
				detailLayer.LockData();

				if (cell.DetailLayers[layer] != null)
					cell.DetailLayers[layer].Replace(detailLayer);
				else
					cell.DetailLayers[layer] = detailLayer;

				return true;
			}
		}

		Vector4 CalculateColor(Vector3 position, DetailColor detailColor, DetailNoiseSpread noiseSpread)
		{
			// Perlin noise at the scaled x and z blends from DryColor toward HealthyColor; a noise
			// value of 0.25 gives a colour a quarter of the way to healthy.
			return Color.Lerp(detailColor.DryColor, detailColor.HealthyColor, Mathf.PerlinNoise(position.x * noiseSpread.NoiseSpread, position.z * noiseSpread.NoiseSpread));
		}
	}
}
