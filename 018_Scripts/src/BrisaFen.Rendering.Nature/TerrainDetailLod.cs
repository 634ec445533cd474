/*
 * One level of detail for a TerrainDetail. It holds a cull-distance property and one
 * TerrainDetailMesh per renderer, where a mesh's index matches its renderer's position in the LOD.
 * Refresh sets Index, refreshes the properties, resizes the mesh array when the renderer count
 * changes, and then refreshes each mesh. It throws when the LOD has no renderers, a null renderer,
 * or a renderer that is not a MeshRenderer.
 */
using System;
using UnityEngine;

namespace BrisaFen.Rendering.Nature {
	public class TerrainDetailLod {
		private readonly LodProperty[] _lodProperties = new LodProperty[] {
			new LodCullDistance(),
		};

		public bool IsDirty { get; private set; }

		public bool RequiresRebuild { get; private set; }

		public int Index { get; private set; }

		public TerrainDetailMesh[] Meshes => _meshes;

		private TerrainDetailMesh[] _meshes = new TerrainDetailMesh[0];

		public void Dispose() {
			foreach (var mesh in _meshes)
				mesh.Dispose();
			foreach (var property in _lodProperties)
				property.Dispose();
		}

		public T GetProperty<T>() where T : LodProperty {
			foreach (var property in _lodProperties) {
				if (property is T p)
					return p;
			}

			throw new NullReferenceException($"Detail LOD does not have a property of type {typeof(T)}");
		}

		public void Refresh(TerrainDetail terrainDetail, LOD lod, int index, TerrainDetail.Settings settings) {
			// Cleared first, and CacheMeshRenderers may set them again when the renderer count
			// changes.
			IsDirty = false;
			RequiresRebuild = false;
			Index = index;

			foreach (var property in _lodProperties) {
				property.Refresh(terrainDetail, lod);
				if (property.IsDirty) {
					IsDirty = true;
					if (property.RequiresRebuild)
						RequiresRebuild = true;
				}
			}

			var renderers = CacheMeshRenderers(lod);
			if (renderers.Length == 0)
				throw new NoRendererInLodException();

			for (var i = 0; i < renderers.Length; i++) {
				if (renderers[i] == null)
					throw new RendererNullException();

				// If an exception is thrown partway through the loop, meshes at earlier indexes
				// have already been refreshed.
				if (renderers[i] is MeshRenderer meshRenderer) {
					_meshes[i].Refresh(terrainDetail, this, meshRenderer, settings);
					if (_meshes[i].IsDirty) {
						IsDirty = true;
						if (_meshes[i].RequiresRebuild)
							RequiresRebuild = true;
					}
				} else
					throw new InvalidRendererTypeException(renderers[i].ToString());
			}
		}

		private Renderer[] CacheMeshRenderers(LOD lod) {
			var renderers = lod.renderers;
			// The array is replaced only when the count differs. Otherwise the existing meshes are
			// reused in place.
			if (renderers.Length != _meshes.Length) {
				foreach (var mesh in _meshes)
					mesh.Dispose();

				_meshes = new TerrainDetailMesh[renderers.Length];
				for (var i = 0; i < _meshes.Length; i++) {
					_meshes[i] = new TerrainDetailMesh();
				}

				IsDirty = true;
				RequiresRebuild = true;
			}

			return (renderers);
		}
	}
}
