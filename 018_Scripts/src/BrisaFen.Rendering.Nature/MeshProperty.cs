/*
 * Base for per-renderer mesh properties. Refresh reads renderer state, and IsDirty,
 * RequiresRebuild and Hash tell the owning TerrainDetailMesh what changed.
 */
using System;
using UnityEngine;

namespace BrisaFen.Rendering.Nature {
	public abstract class MeshProperty : IDisposable, IMeshProperty {
		public bool IsDirty { get; protected set; }

		public abstract bool RequiresRebuild { get; }

		public abstract int Hash { get; }

		/// <summary>
		/// Derived setters call this only when a value actually changes.
		/// </summary>
		protected void SetDirty() =>
			IsDirty = true;

		public abstract void Dispose();

		public abstract void Refresh(TerrainDetail terrainDetail, MeshRenderer meshRenderer, TerrainDetail.Settings settings);
	}
}
