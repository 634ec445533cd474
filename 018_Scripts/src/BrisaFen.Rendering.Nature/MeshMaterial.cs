/*
 * Keeps one instanced copy of each shared material on a MeshRenderer and sets each copy up for
 * this renderer, with keywords, instancing, render queue and tint colours. Refresh reads the
 * shared materials into a static scratch list and resizes the per-submesh arrays when the count
 * changes. It pulls the dry and healthy colours and the noise spread from the owning
 * TerrainDetail, then refreshes each submesh in turn. After that it checks that all submeshes
 * share one colour method and works out whether every copy supports procedural instancing. IsDirty
 * and RequiresRebuild report whether a copy was replaced or the arrays were resized.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrisaFen.Rendering.Nature {
	public class MeshMaterial : MeshProperty {
		private Color _healthyColor;
		private Color _dryColor;
		private float _noiseSpread;
		private bool _requiresRebuild;

		/// <summary>
		/// False when both colours are white. Otherwise it is true only if some submesh uses the
		/// Color or Tint method.
		/// </summary>
		public bool RequiresCpuColor {
			get {
				if (_healthyColor == Color.white && _dryColor == Color.white)
					return false;
				for (int i = 0, iMax = _colorMethods.Length; i < iMax; i++) {
					if (_colorMethods[i] == InstanceData.ColorType.Color ||
					    _colorMethods[i] == InstanceData.ColorType.Tint)
						return true;
				}

				return false;
			}
		}

		public InstanceData.ColorType[] ColorMethods {
			get => _colorMethods;
			set {
				// Compares references, so assigning the same array instance again does not mark
				// the property dirty.
				if (value != _colorMethods) {
					_colorMethods = value;
					SetDirty();
				}
			}
		}

		public Material[] Materials {
			get => _materials;
			set {
				if (value != _materials) {
					_materials = value;
					SetDirty();
				}
			}
		}

		public bool SupportsProceduralInstancing { get; private set; }

		public override bool RequiresRebuild => _requiresRebuild;

		/// <summary>
		/// Starts at 31 and folds in each original material's instance ID, then the
		/// RequiresCpuColor flag; unchecked lets it wrap on overflow. Example: one material with ID
		/// 5 and the flag false (false hashes to 0) gives 31*31+5 = 966, then 966*31+0 = 29946.
		/// </summary>
		public override int Hash {
			get {
				unchecked {
					var hash = 31;
					foreach (var material in _originalMaterials) {
						hash = hash * 31 + material.GetInstanceID();
					}

					hash = hash * 31 + RequiresCpuColor.GetHashCode();
					return hash;
				}
			}
		}

		/// <summary>
		/// Checks in order: a non-empty "NatureRendererInstancing" shader tag (fallback shaders
		/// included), then a float property with a leading underscore, then one without it. A float
		/// counts as enabled only when it is above zero.
		/// </summary>
		internal static bool MaterialSupportsProceduralInstancing(Material material) {
			if (material == null)
				throw new ArgumentNullException(nameof(material));

			if (!string.IsNullOrEmpty(material.GetTag("NatureRendererInstancing", true)))
				return true;

			if (material.HasProperty("_NatureRendererInstancing"))
				return material.GetFloat("_NatureRendererInstancing") > 0;

			if (material.HasProperty("NatureRendererInstancing"))
				return material.GetFloat("NatureRendererInstancing") > 0;

			return false;
		}

		public override void Dispose() =>
			DestroyInstancedMaterials();

		/// <summary>
		/// Both flags are cleared first, so afterwards they describe only this call.
		/// </summary>
		public override void Refresh(TerrainDetail terrainDetail, MeshRenderer meshRenderer, TerrainDetail.Settings settings) {
			IsDirty = false;
			_requiresRebuild = false;

			// _sharedMaterials is static, so every MeshMaterial uses this one list as scratch
			// space.
			meshRenderer.GetSharedMaterials(_sharedMaterials);
			if (_sharedMaterials.Count == 0)
				throw new Exception("Mesh Renderer does not have any materials assigned");

			// The old copies are destroyed before the arrays are replaced. The fresh arrays hold
			// nulls, so every submesh then fails the original-material check and gets a new copy.
			// The arrays start empty, so the first Refresh always takes this branch.
			if (_sharedMaterials.Count != _materials.Length) {
				DestroyInstancedMaterials();
				_materials = new Material[_sharedMaterials.Count];
				_originalMaterials = new Material[_sharedMaterials.Count];
				_colorMethods = new InstanceData.ColorType[_sharedMaterials.Count];
				IsDirty = true;
				_requiresRebuild = true;
			}

			var detailColor = terrainDetail.GetProperty<DetailColor>();
			_dryColor = detailColor.DryColor;
			_healthyColor = detailColor.HealthyColor;
			_noiseSpread = terrainDetail.GetProperty<DetailNoiseSpread>().NoiseSpread;
			for (var i = 0; i < _materials.Length; i++) {
				Refresh(terrainDetail, meshRenderer, i, settings);
			}

			// Every submesh must use the same colour method, because
			// TerrainDetailMesh.ToInstanceData passes on only ColorMethods[0].
			for (int i = 1, iMax = _colorMethods.Length; i < iMax; i++) {
				if (_colorMethods[i] != _colorMethods[0])
					throw new MixedColorMethodException();
			}

			Materials = _materials;
			// Ends true only when every instanced copy passes
			// MaterialSupportsProceduralInstancing.
			SupportsProceduralInstancing = true;
			foreach (var material in _materials) {
				if (!MaterialSupportsProceduralInstancing(material))
					SupportsProceduralInstancing = false;
			}
		}

		private void Refresh(TerrainDetail terrainDetail, MeshRenderer meshRenderer, int subMeshIndex, TerrainDetail.Settings settings) {
			var sharedMaterial = _sharedMaterials[subMeshIndex];
			if (sharedMaterial == null)
				throw new Exception("Mesh Renderer has an unassigned material");

			// When _originalMaterials holds null, the first test already succeeds, so
			// ShaderChanged is never called with a null copy.
			if (sharedMaterial != _originalMaterials[subMeshIndex] || ShaderChanged(sharedMaterial, _materials[subMeshIndex])) {
				DestroyInstancedMaterial(subMeshIndex);
				_originalMaterials[subMeshIndex] = sharedMaterial;
				_materials[subMeshIndex] = InstantiateMaterial(sharedMaterial);
				IsDirty = true;
				_requiresRebuild = true;
			}

			// Runs on every refresh, not only when the copy is replaced, so edits to the shared
			// material carry over to the copy.
			_colorMethods[subMeshIndex] = DetectColorMethod(sharedMaterial);

			_materials[subMeshIndex].CopyPropertiesFromMaterial(sharedMaterial);
			// Runs after CopyPropertiesFromMaterial, so the copy does not overwrite the keyword
			// and colour changes made here.
			SetupMaterial(_materials[subMeshIndex], _colorMethods[subMeshIndex], settings);
		}

		private bool ShaderChanged(Material a, Material b) {
			if (a.shader != b.shader)
				return true;
			// A second check that compares shader instance IDs.
			if (a.shader.GetInstanceID() != b.shader.GetInstanceID())
				return true;
			return false;
		}

		private void DestroyInstancedMaterials() {
			for (var i = 0; i < _materials.Length; i++) {
				DestroyInstancedMaterial(i);
			}
		}

		private void DestroyInstancedMaterial(int subMeshIndex) {
			// The slot is set to null after destruction, so calling this again for the same index
			// does nothing.
			if (_materials[subMeshIndex] != null) {
				UnityEngine.Object.DestroyImmediate(_materials[subMeshIndex]);
				_materials[subMeshIndex] = null;
			}
		}

		private Material InstantiateMaterial(Material material) {
			var instance = UnityEngine.Object.Instantiate(material);
			// HideAndDontSave keeps the copy out of the hierarchy and out of saved scenes.
			instance.hideFlags = HideFlags.HideAndDontSave;
			instance.name = material.name;
			return instance;
		}

		private Material SetupMaterial(Material material, InstanceData.ColorType colorMethod, TerrainDetail.Settings settings) {
			material.EnableKeyword("NATURE_RENDERER");
			material.DisableKeyword("UNITY_INSTANCED_LOD_FADE");
			material.DisableKeyword("LOD_FADE_CROSSFADE");
			material.enableInstancing = true;

			if (settings.OverrideRenderQueue)
				material.renderQueue = 2500;

			// Colours are pushed only for the GPU tint method, and only when at least one of them
			// differs from white. The spread is set only if the shader declares it.
			if (colorMethod == InstanceData.ColorType.GPU_Tint) {
				if (_healthyColor != Color.white || _dryColor != Color.white) {
					material.SetColor("_Tint", _healthyColor);
					material.SetColor("_TintVariation", _dryColor);
					if (material.HasProperty("_ColorVariationSpread"))
						material.SetFloat("_ColorVariationSpread", _noiseSpread);
				}
			}

			return material;
		}

		/// <summary>
		/// Order sets precedence: GPU_HSL, GPU_Tint, Color, Tint, HSV, then None. For example, a
		/// material with _Tint and _TintVariation but _COLOR_TINT disabled and no _Color is classed
		/// as Tint.
		/// </summary>
		private InstanceData.ColorType DetectColorMethod(Material material) {
			if (material == null)
				return InstanceData.ColorType.None;
			if (material.HasProperty("_HSL") && material.HasProperty("_HSLVariation") && material.IsKeywordEnabled("_COLOR_HSL"))
				return InstanceData.ColorType.GPU_HSL;
			if (material.HasProperty("_Tint") && material.HasProperty("_TintVariation") && material.IsKeywordEnabled("_COLOR_TINT"))
				return InstanceData.ColorType.GPU_Tint;
			if (material.HasProperty("_Color"))
				return InstanceData.ColorType.Color;
			if (material.HasProperty("_Tint"))
				return InstanceData.ColorType.Tint;
			if (material.HasProperty("_Hue") && material.HasProperty("_Saturation") && material.HasProperty("_Lightness"))
				return InstanceData.ColorType.HSV;
			return InstanceData.ColorType.None;
		}

		private static List<Material> _sharedMaterials = new List<Material>();
		private InstanceData.ColorType[] _colorMethods = new InstanceData.ColorType[0];
		private Material[] _materials = new Material[0];
		private Material[] _originalMaterials = new Material[0];
	}
}
