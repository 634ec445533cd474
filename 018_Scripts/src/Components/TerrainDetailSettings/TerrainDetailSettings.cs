/*
 * An optional component on a detail prefab that acts as its ISpawner. TerrainDetail.Refresh finds
 * it with GetComponent and calls Refresh, which stores the detail and reports a change of the
 * alignment value. GetCapacity and Spawn lazily build a CustomSpawner for that detail. Spawn
 * copies the current alignment onto it before each run.
 */
using UnityEngine;
using BrisaFen.Rendering.Nature.Spawning;

namespace BrisaFen.Rendering.Nature {
	/// <summary>
	/// Optional component that determines how detail prototypes are placed on the terrain.
	/// </summary>
	[ExecuteAlways]
	public class TerrainDetailSettings : MonoBehaviour, ISpawner {
		[Range(0, 1)]
		[SerializeField]
		private float _alignToTerrainSurface = 1f;

		/// <summary>
		/// Not serialized, so it starts at 0 after loading. The first Refresh with the default of 1
		/// therefore reports a change.
		/// </summary>
		[System.NonSerialized]
		private float _storedAlignToTerrainSurfaceValue;

		private CustomSpawner _spawner;

		private TerrainDetail _detail;

		public bool Refresh(TerrainDetail terrainDetail) {
			_detail = terrainDetail;

			if (_alignToTerrainSurface != _storedAlignToTerrainSurfaceValue) {
				_storedAlignToTerrainSurfaceValue = _alignToTerrainSurface;
				return true;
			}

			return false;
		}

		int ISpawner.GetCapacity(TerrainData terrainData, in TerrainRect terrainRect) =>
			GetCapacity(terrainData, in terrainRect);

		public int GetCapacity(TerrainData terrainData, in TerrainRect terrainRect) {
			Initialize();
			return (_spawner.GetCapacity(terrainData, in terrainRect));
		}

		void ISpawner.Spawn(TerrainData terrainData, in TerrainRect terrainRect, ref SpawnResult result) =>
			Spawn(terrainData, in terrainRect, ref result);

		public void Spawn(TerrainData terrainData, in TerrainRect terrainRect, ref SpawnResult result) {
			Initialize();
			_spawner.AlignToSurface = _alignToTerrainSurface;
			_spawner.Spawn(terrainData, in terrainRect, ref result);
		}

		/// <summary>
		/// Built once, from whichever detail the latest Refresh stored before the first GetCapacity
		/// or Spawn call.
		/// </summary>
		private void Initialize() {
			if (_spawner == null)
				_spawner = new CustomSpawner(_detail);
		}

		private class CustomSpawner : Spawner {
			public float AlignToSurface;

			public CustomSpawner(TerrainDetail detail) : base(detail) {
			}

			protected override void SetRotation(ref Instance instance, in Random random, TerrainData terrainData) {
				base.SetRotation(ref instance, in random, terrainData);

				// At 1 the base rotation is kept. Below 1 the code blends from a yaw-only rotation
				// (random.Value.y times 180 degrees about up, applied to the orientation) toward
				// the surface-aligned rotation. At 0 the yaw-only rotation is used fully, and at
				// 0.5 the result lies halfway.
				if (AlignToSurface < 1) {
					instance.Rotation = Quaternion.Lerp(
						Quaternion.AngleAxis(random.Value.y * 180, Vector3.up) * Settings.Orientation,
						instance.Rotation,
						AlignToSurface
					);
				}
			}
		}
	}
}
