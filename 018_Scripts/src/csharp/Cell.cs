/*
 * Holds one terrain grid cell: its local and world bounds, one DetailLayer slot per detail map,
 * and per-camera distance caches. The layer array is guarded by DetailLayersLock; each locking
 * site passes an ID from LockIDs so the current owner can be named. BuildTask fills the slots,
 * Dispose and Clear release them, and RecalculateBounds grows the world bounds to the layers that
 * hold instances.
 */
using System.Collections.Concurrent;
using UnityEngine;
using UnityEngine.Profiling;
using BrisaFen.Threading;
using BrisaFen.Rendering.Nature.Profiling;
using System.Collections.Generic;

namespace BrisaFen.Rendering.Nature
{
	public class Cell
	{
		/// <summary>
		/// A 4 by 4 cache of squared distances; float.MaxValue marks an entry that still needs
		/// computing.
		/// </summary>
		private float[,] _cachedDistances = new float[4, 4];
		private float _cachedDistanceToCenter;
		bool _isDisposed;

		/// <summary>
		/// Identifies which method holds DetailLayersLock; NameLookup turns the ID into a readable
		/// name.
		/// </summary>
		internal class LockIDs
		{
			public const int SetDetailLayers = 1;
			public const int Dispose = 2;
			public const int Clear = 3;
			public const int Move = 4;
			public const int RecalculateBounds = 5;
			public const int ReplaceDetailLayer = 6;
			public const int BuildDetailLayer = 7;
			public const int ValidateDetailLayers = 8;
			public const int ReplaceDetailLayersInRenderers = 9;
			public const int CellLodChanged = 10;

			public static readonly Dictionary<int, string> NameLookup = new Dictionary<int, string>
			{
				{ SetDetailLayers, "Cell.SetDetailLayers" },
				{ Dispose, "Cell.Dispose" },
				{ Clear, "Cell.Clear" },
				{ Move, "Cell.Move" },
				{ RecalculateBounds, "Cell.RecalculateBounds" },
				{ ReplaceDetailLayer, "BuildTask.ReplaceDetailLayer" },
				{ BuildDetailLayer, "BuildTask.BuildDetailLayer" },
				{ ValidateDetailLayers, "BuildTask.ValidateDetailLayers" },
				{ ReplaceDetailLayersInRenderers, "DetailRenderer.ReplaceDetailLayersInRenderers" },
				{ CellLodChanged, "DetailRenderer.CellLodChanged" }
			};
		}

		public bool IsDisposed { get { return this._isDisposed; } }
		public bool IsBuilding { get; internal set; }

		public readonly TerrainRect LocalBounds;
		public Bounds WorldBounds { get; private set; }
		public float WorldBoundsExtends { get; private set; }

		public readonly object DetailLayersLock = new object();
		/// <summary>
		/// Set through the Lock helper to the LockIDs value of the current holder.
		/// </summary>
		public int DetailLayersLockOwner;

		public readonly int X, Z;
		public readonly TerrainData TerrainData;

		internal DetailLayer[] DetailLayers { get; private set; }

		public Cell(TerrainData terrainData, TerrainRect bounds, int x, int z)
		{
			this.X = x;
			this.Z = z;
			this.TerrainData = terrainData;
			this.LocalBounds = bounds;

			this.RecalculateBounds();

			this.DetailLayers = new DetailLayer[terrainData.Detailmaps.Length];
		}

		/// <summary>
		/// Built from X and Z only, so two cells at the same grid coordinates hash alike even on
		/// different terrains.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 1430287;
			hash = hash * 7302013 ^ this.X.GetHashCode();
			hash = hash * 7302013 ^ this.Z.GetHashCode();
			return hash;
		}

		internal void SetDetailLayers(DetailLayer[] layers)
		{
			using (new Lock(this.DetailLayersLock, ref this.DetailLayersLockOwner, LockIDs.SetDetailLayers, LockIDs.NameLookup))
			{
				this.DetailLayers = layers;
			}
		}

		/// <summary>
		/// Resets both caches to the float.MaxValue sentinel so the next lookups recompute them.
		/// </summary>
		internal void ClearCachedDistances()
		{
			for (int x = 0; x < this._cachedDistances.GetLength(0); x++)
			{
				for (int z = 0; z < this._cachedDistances.GetLength(1); z++)
					this._cachedDistances[x, z] = float.MaxValue;
			}

			this._cachedDistanceToCenter = float.MaxValue;
		}

		internal float GetCachedDistance(Vector3 cameraPosition, Vector3 terrainPosition)
		{
			if (this._cachedDistanceToCenter == float.MaxValue)
				this._cachedDistanceToCenter = Vector3.Distance(this.WorldBounds.center, cameraPosition);

			return this._cachedDistanceToCenter;
		}

		/// <summary>
		/// x and z index the 4 by 4 cache and must be 0 to 3. The squared distance goes to
		/// worldBounds' centre, not the cell's own bounds.
		/// </summary>
		internal float GetCachedDistanceSqr(int x, int z, Bounds worldBounds, Vector3 cameraPosition, Vector3 terrainPosition)
		{
			if (this._cachedDistances[x, z] == float.MaxValue)
				this._cachedDistances[x, z] = (cameraPosition - worldBounds.center).sqrMagnitude;

			return this._cachedDistances[x, z];
		}

		internal void Dispose()
		{
			if (this._isDisposed) return;
			// The flag is set before taking the lock, so a BuildTask waiting on the lock sees the
			// cell as disposed and does not publish into it.
			this._isDisposed = true;

			using (new Lock(this.DetailLayersLock, ref this.DetailLayersLockOwner, LockIDs.Dispose, LockIDs.NameLookup))
			{
				for (int layer = 0; layer < this.DetailLayers.Length; layer++)
				{
					ProfilerSampleScope.Begin("Dispose Detail Layer");
					if (this.DetailLayers[layer] != null)
					{
						this.DetailLayers[layer].Replacement?.Dispose();
						this.DetailLayers[layer].Dispose();
					}
					ProfilerSampleScope.End();
				}

				// The array itself is dropped; Move and RecalculateBounds skip a null array.
				this.DetailLayers = null;
			}

			this.IsBuilding = false;
		}

		/// <summary>
		/// Unlike Dispose, keeps the array and its length, so the slots can be rebuilt later.
		/// </summary>
		internal void Clear()
		{
			if (this._isDisposed) return;

			using (new Lock(this.DetailLayersLock, ref this.DetailLayersLockOwner, LockIDs.Clear, LockIDs.NameLookup))
			{
				for (int layer = 0; layer < this.DetailLayers.Length; layer++)
				{
					if (this.DetailLayers[layer] != null)
					{
						this.DetailLayers[layer].Replacement?.Dispose();
						this.DetailLayers[layer].Dispose();
						this.DetailLayers[layer] = null;
					}
				}

				this.IsBuilding = false;
			}
		}

		public void Move(Vector3 offset, bool clearCache)
		{
			using (new Lock(this.DetailLayersLock, ref this.DetailLayersLockOwner, LockIDs.Move, LockIDs.NameLookup))
			{
				this.WorldBounds = new Bounds(this.WorldBounds.center + offset, this.WorldBounds.size);
				if (this.DetailLayers != null)
				{
					for (int d = 0; d < this.DetailLayers.Length; d++)
						if (this.DetailLayers[d] != null)
							this.DetailLayers[d].Move(offset, clearCache);
				}
			}
		}

		/// <summary>
		/// Starts from the local bounds moved into world space. When any layer, or its pending
		/// replacement, holds instances, the result becomes the union of those layers' world
		/// bounds.
		/// </summary>
		public void RecalculateBounds()
		{
			var bounds = (Bounds)this.LocalBounds;
			bounds.center += (Vector3)this.TerrainData.Position;

			using (new Lock(this.DetailLayersLock, ref this.DetailLayersLockOwner, LockIDs.RecalculateBounds, LockIDs.NameLookup))
			{
				if (this.DetailLayers != null)
				{
					bool first = false;
					for (int d = 0; d < this.DetailLayers.Length; d++)
						if (this.DetailLayers[d] != null && (this.DetailLayers[d].Replacement ?? this.DetailLayers[d]).InstanceCount > 0)
						{
							var layerBounds = (this.DetailLayers[d].Replacement ?? this.DetailLayers[d]).WorldBounds;
							if (!first)
							{
								bounds = layerBounds;
								first = true;
							}
							else
								bounds.Encapsulate(layerBounds);
						}
				}

				this.WorldBounds = bounds;
				// The length of the extents is half the box diagonal; extents of (3, 4, 0) give 5.
				this.WorldBoundsExtends = bounds.extents.magnitude;
			}
		}
	}
}
