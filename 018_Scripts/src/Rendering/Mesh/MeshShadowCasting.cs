/*
 * Copies the renderer's receive-shadows flag and shadow casting mode. It marks itself dirty only
 * when one of them changes and never asks for a rebuild itself.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace BrisaFen.Rendering.Nature {
	public class MeshShadowCasting : MeshProperty {
		private bool _receiveShadows;
		private ShadowCastingMode _shadowCastingMode;

		public bool ReceiveShadows {
			get => _receiveShadows;
			set {
				if (value != _receiveShadows) {
					_receiveShadows = value;
					SetDirty();
				}
			}
		}

		public ShadowCastingMode ShadowCastingMode {
			get => _shadowCastingMode;
			set {
				if (value != _shadowCastingMode) {
					_shadowCastingMode = value;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// A change still causes a rebuild indirectly, because Hash feeds the mesh hash that
		/// TerrainDetailMesh compares.
		/// </summary>
		public override bool RequiresRebuild => false;

		/// <summary>
		/// Example: receiving shadows with mode On (1) gives 14, and not receiving with Off (0)
		/// gives 31. The two ranges, 13–16 and 31–34, never overlap.
		/// </summary>
		public override int Hash => (_receiveShadows ? 13 : 31) + (int) _shadowCastingMode;

		public override void Dispose() {
		}

		public override void Refresh(TerrainDetail terrainDetail, MeshRenderer meshRenderer, TerrainDetail.Settings settings) {
			IsDirty = false;

			ReceiveShadows = meshRenderer.receiveShadows;
			ShadowCastingMode = meshRenderer.shadowCastingMode;
		}
	}
}
