/*
 * Wraps one terrain detail layer and turns its prototype into LOD levels, each holding
 * per-renderer meshes. A detail layer can have a prefab or only a grass texture; with only a
 * texture, a grass prototype is generated and cached. Refresh resets the dirty flags, refreshes
 * the detail properties and then the LODs, which refresh their meshes. It also asks an optional
 * ISpawner component and rechecks instancing support. Dirty flags rise from mesh to LOD to detail.
 * Exceptions are collected into Exceptions rather than thrown, and most public members run while
 * holding a Lock on the instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using BrisaFen.Rendering.Nature.Spawning;
using BrisaFen.Threading;

namespace BrisaFen.Rendering.Nature {
	public class TerrainDetail {
		private readonly DetailProperty[] _properties = new DetailProperty[] {
			new DetailSize(),
			new DetailColor(),
			new DetailTransform(),
			new DetailNoiseSpread()
		};

		public readonly int Index;
		private readonly TerrainData _terrainData;
		private MeshGenerator _meshGenerator;
		private GameObject _generatedPrototype;
		private Material _generatedMaterial;
		private Texture2D _grassTexture;
		private Material _grassTextureMaterial;
		private MeshNormalMode _meshNormalMode;
		private ShadowCastingMode _shadowCastingMode;
		private bool _specularHighlights;
		private bool _translucency;
		private bool _supportsProceduralInstancing;
		/// <summary>
		/// Scratch list that is cleared at the start of each Refresh and copied into Exceptions at
		/// the end.
		/// </summary>
		private List<System.Exception> _exceptions = new List<System.Exception>();

		public GameObject Prototype { get; private set; }

		public bool HasLodGroup { get; private set; }

		public TerrainDetailLod[] Lods { get; private set; } = new TerrainDetailLod[0];

		/// <summary>
		/// Flag to check whether this <see cref="TerrainDetail"/> has been changed.
		/// </summary>
		internal bool IsDirty { get; private set; }

		/// <summary>
		/// Flag to check whether this <see cref="TerrainDetail"/> displaying mesh is different and requires the scene to rebuild it's renderer.
		/// </summary>
		internal bool RequiresRebuild { get; private set; }

		public string Name { get; private set; }
		internal Exception[] Exceptions { get; private set; }
		public bool IsValid => Exceptions == null || Exceptions.Length == 0;
		/// <summary>
		/// False as soon as any mesh in any LOD has a material without procedural instancing
		/// support. It is true when there are no LODs at all.
		/// </summary>
		public bool SupportsIndirectInstancing { get {
			using (new Lock(this)) {
				foreach (var lod in Lods) {
					foreach (var mesh in lod.Meshes) {
						if (!(mesh.GetProperty<MeshMaterial>().SupportsProceduralInstancing))
							return false;
					}
				}
				return true;
			}
		} }

		public ISpawner Spawner { get; private set; }

		public TerrainDetail(TerrainData terrainData, DetailPrototype detail, int layer, Settings settings) {
			Index = layer;
			_terrainData = terrainData;
			// Refresh catches its own errors, so a bad prototype appears in Exceptions instead of
			// making the constructor throw.
			Refresh(detail, settings);
		}

		public void Dispose() {
			using (new Lock(this)) {
				foreach (var lod in Lods)
					lod.Dispose();

				foreach (var property in _properties) {
					property.Dispose();
				}

				DisposeGeneratedPrototype();
			}
		}

		/// <summary>
		/// The property set is fixed, so this throws only for types outside the four listed in
		/// _properties.
		/// </summary>
		public T GetProperty<T>() where T : DetailProperty {
			using (new Lock(this)) {
				foreach (var p in _properties) {
					if (p is T prop)
						return prop;
				}
			}

			throw new NullReferenceException($"Terrain Detail does not have a property of type {typeof(T)}");
		}

		/// <summary>
		/// Matches by reference and returns -1 when the LOD is not in Lods.
		/// </summary>
		public int IndexOfLod(TerrainDetailLod lod) {
			for (var i = 0; i < Lods.Length; i++) {
				if (Lods[i] == lod)
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Merges the bounds of every mesh in every LOD with Encapsulate. With no meshes it returns
		/// a default Bounds.
		/// </summary>
		public Bounds CalculateBounds() {
			Bounds? bounds = null;
			using (new Lock(this)) {
				foreach (var lod in Lods) {
					foreach (var mesh in lod.Meshes) {
						if (bounds.HasValue) {
							var b = bounds.Value;
							b.Encapsulate(mesh.GetProperty<MeshBounds>().Bounds);
							bounds = b;
						} else bounds = mesh.GetProperty<MeshBounds>().Bounds;
					}
				}
			}

			return (bounds ?? default);
		}

		/// <summary>
		/// This method is the main method of the refresh process. It updates all internal dirty bits and collects any exceptions in the Exceptions property.
		/// </summary>
		public void Refresh(DetailPrototype detail, Settings settings) {
			using (new Lock(this)) {
				IsDirty = false;
				RequiresRebuild = false;
				_exceptions.Clear();

				try {
					// A layer with neither a prefab nor a texture fails at once.
					if (detail.prototype == null && detail.prototypeTexture == null)
						throw new PrefabNullException();

					// Any change to the texture or to the settings below drops the generated
					// prototype, so GeneratePrototype builds a new one. These settings are checked
					// only for texture-based layers.
					if (detail.prototypeTexture != _grassTexture) {
						_grassTexture = detail.prototypeTexture;
						DisposeGeneratedPrototype();
					}

					if (detail.prototypeTexture != null) {
						if (settings.MaterialOverride != _grassTextureMaterial) {
							_grassTextureMaterial = settings.MaterialOverride;
							DisposeGeneratedPrototype();
						}

						if (settings.ShadowCasting != _shadowCastingMode) {
							_shadowCastingMode = settings.ShadowCasting;
							DisposeGeneratedPrototype();
						}

						if (settings.MeshNormals != _meshNormalMode) {
							_meshNormalMode = settings.MeshNormals;
							DisposeGeneratedPrototype();
						}

						if (settings.SpecularHighlights != _specularHighlights) {
							_specularHighlights = settings.SpecularHighlights;
							DisposeGeneratedPrototype();
						}

						if (settings.Translucency != _translucency) {
							_translucency = settings.Translucency;
							DisposeGeneratedPrototype();
						}
					}

					// A prefab takes precedence; the texture path is used only when no prefab is
					// set.
					Prototype = detail.prototype;
					if (Prototype == null)
						Prototype = GeneratePrototype(
							detail.prototypeTexture,
							settings.MaterialOverride,
							settings.ShadowCasting,
							settings.MeshNormals,
							settings.SpecularHighlights,
							settings.Translucency
						);

					Name = Prototype.name;

					RefreshProperties(detail, Prototype);
					RefreshLod(Prototype, settings);

					Spawner = Prototype.GetComponent<ISpawner>();
					// A spawner that reports a change forces a rebuild. TerrainDetailSettings does
					// this when its alignment value changes.
					if (Spawner != null && Spawner.Refresh(this)) {
						IsDirty = true;
						RequiresRebuild = true;
					}

					// Rebuilds when instancing support differs from the value stored on the last
					// refresh.
					if (_supportsProceduralInstancing != SupportsIndirectInstancing) {
						_supportsProceduralInstancing = SupportsIndirectInstancing;
						IsDirty = true;
						RequiresRebuild = true;
					}
				} catch (Exception ex) {
					_exceptions.Add(ex);
				} finally {
					// Exceptions is null when nothing failed, which IsValid counts as valid.
					if (_exceptions.Count > 0)
						Exceptions = _exceptions.ToArray();
					else
						Exceptions = null;
				}
			}
		}

		/// <summary>
		/// Creates the generator, the material and the mesh lazily, keeping each until
		/// DisposeGeneratedPrototype drops them. DoubleSided normals give flipped normals and a
		/// vertex normal strength of 1; Up gives 0.
		/// </summary>
		private GameObject GeneratePrototype(Texture2D texture, Material material, ShadowCastingMode shadowCasting, MeshNormalMode meshNormals, bool specularHighlights, bool translucency) {
			if (_meshGenerator == null)
				_meshGenerator = new MeshGenerator();

			if (_generatedMaterial == null) {
				_generatedMaterial = _meshGenerator.CreateGrassMaterial(texture, material, new MeshGenerator.MaterialSettings {
					FlipNormals = meshNormals == MeshNormalMode.DoubleSided,
					VertexNormalStrength = meshNormals == MeshNormalMode.DoubleSided ? 1 : 0,
					SpecularHighlights = specularHighlights,
					Translucency = translucency,
				});
			} else if (material != null)
				_meshGenerator.RefreshMaterial(_generatedMaterial, texture, material);

			if (_generatedPrototype == null) {
				// Vertex normals are requested only in Up mode, and only when the material does
				// not declare _VertexNormalStrength.
				var useVertexNormal = meshNormals == MeshNormalMode.Up;
				if (_generatedMaterial.HasProperty("_VertexNormalStrength"))
					useVertexNormal = false;
				_generatedPrototype = _meshGenerator.CreateGrassMesh(_generatedMaterial, shadowCasting, useVertexNormal);
				_generatedPrototype.name = texture.name;
			}

			return (_generatedPrototype);
		}

		/// <summary>
		/// Disposes the generator and drops all three cached references, so the next
		/// GeneratePrototype builds everything again.
		/// </summary>
		private void DisposeGeneratedPrototype() {
			if (_meshGenerator != null)
				_meshGenerator.Dispose();

			_meshGenerator = null;
			_generatedMaterial = null;
			_generatedPrototype = null;
		}

		private void RefreshProperties(DetailPrototype detail, GameObject gameObject) {
			foreach (var property in _properties) {
				try {
					property.Refresh(detail, gameObject);
				} catch (Exception ex) {
					_exceptions.Add(ex);
				} finally {
					// Read in finally, so a property that marked itself dirty before throwing
					// still passes its flags up.
					if (property.IsDirty) {
						IsDirty = true;

						if (property.RequiresRebuild)
							RequiresRebuild = true;
					}
				}
			}
		}

		/// <summary>
		/// Passes every material of every mesh to GraphicsOptimizer, together with the owner id.
		/// </summary>
		public void RestoreTextures(int owner) {
			foreach (var lod in Lods) {
				foreach (var mesh in lod.Meshes) {
					var m = mesh.GetProperty<MeshMaterial>();
					if (m != null) {
						foreach (var material in m.Materials) {
							GraphicsOptimizer.Instance.RestoreTextureSettings(material, owner);
						}
					}
				}
			}
		}

		public void OptimizeTextures(int owner) {
			foreach (var lod in Lods) {
				foreach (var mesh in lod.Meshes) {
					var m = mesh.GetProperty<MeshMaterial>();
					if (m != null) {
						foreach (var material in m.Materials) {
							GraphicsOptimizer.Instance.OptimizeTextureSettings(material, owner);
						}
					}
				}
			}
		}

		private void RefreshLod(GameObject prototype, Settings settings) {
			var lodGroup = prototype.GetComponent<LODGroup>();

			// Without an LODGroup there is a single LOD, with float.MaxValue as its screen height,
			// holding all child MeshRenderers.
			LOD[] lods = lodGroup != null ? lodGroup.GetLODs() : new[] {
				new LOD(float.MaxValue, prototype.GetComponentsInChildren<MeshRenderer>())
			};

			HasLodGroup = lodGroup != null;

			// When the LOD count changes, the old LODs are disposed and empty ones created. Their
			// first Refresh then fills them.
			if (lods.Length != Lods.Length) {
				foreach (var tempLod in Lods)
					tempLod.Dispose();

				Lods = new TerrainDetailLod[lods.Length];
				for (var i = 0; i < Lods.Length; i++) {
					Lods[i] = new TerrainDetailLod();
				}

				IsDirty = true;
				RequiresRebuild = true;
			}

			for (var i = 0; i < Lods.Length; i++) {
				try {
					Lods[i].Refresh(this, lods[i], i, settings);
				} catch (Exception ex) {
					_exceptions.Add(ex);
				} finally {
					if (Lods[i].IsDirty) {
						IsDirty = true;

						if (Lods[i].RequiresRebuild)
							RequiresRebuild = true;
					}
				}
			}
		}

		public struct Settings {
			public Material MaterialOverride;
			public MeshNormalMode MeshNormals;
			public ShadowCastingMode ShadowCasting;
			public bool OverrideRenderQueue;
			public bool SpecularHighlights;
			public bool Translucency;
		}

		public enum ErrorCode {
			PrototypeIsNull,
			MeshRendererIsNull,
			MeshFilterIsNull,
			MeshIsNull,
			InconsistentColoring,
			Exception,
		}

		public enum MeshNormalMode {
			Up,
			DoubleSided
		}
	}
}
