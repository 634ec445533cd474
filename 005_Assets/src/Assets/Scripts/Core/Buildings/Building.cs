/*
 * Builds a stack of floor layers from a prefab and keeps them at one shared construction stage.
 * SetLayerNum adds copies on top, each placed at a running height that grows by the vertical size
 * of the new layer's combined renderer bounds. It can also remove layers from the top, lowering
 * that height back. Setting Stage pushes the stage to each listed layer, and debug keys in Update
 * drive both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
	public class Building : MonoBehaviour
	{
		public BuildingStage Stage
		{
			get
			{
				return this.stage;
			}
			set
			{
				this.stage = value;
				// The stage is re-applied to each layer in the list, even one already at that
				// stage.
				foreach (LayerBuilding layerBuilding in this.layerBuildings)
				{
					layerBuilding.SetBuildingStage(this.Stage);
				}
			}
		}

		private void Update()
		{
			if (Input.GetKeyUp(KeyCode.C))
			{
				// Random.Range with int arguments excludes the maximum, so this picks 1 to 19
				// layers.
				this.SetLayerNum(UnityEngine.Random.Range(1, 20));
			}
			// The stage keys are checked in the order V, B, N, M, so only the first released key
			// in a frame takes effect.
			if (Input.GetKeyUp(KeyCode.V))
			{
				this.Stage = BuildingStage.OnlyColumns;
			}
			else
			{
				if (Input.GetKeyUp(KeyCode.B))
				{
					this.Stage = BuildingStage.ColumnsAndCrossbars;
				}
				else
				{
					if (Input.GetKeyUp(KeyCode.N))
					{
						this.Stage = BuildingStage.ColumnsAndCrossbarsAndCeilings;
					}
					else
					{
						if (Input.GetKeyUp(KeyCode.M))
						{
							this.Stage = BuildingStage.ColumnsAndCrossbarsAndCeilingsAndWalls;
						}
					}
				}
			}
		}

		public void SetLayerNum(int count)
		{
			// A count equal to the current number of layers changes nothing.
			if (count > this.layerNum)
			{
				int num = count - this.layerNum;
				int i = 1;
				while (i <= num)
				{
					LayerBuilding layerBuilding = UnityEngine.Object.Instantiate<LayerBuilding>(this.layerBuildingPrefab);
					layerBuilding.gameObject.SetActive(true);
					layerBuilding.transform.parent = base.transform;
					layerBuilding.transform.localPosition = new Vector3(0f, this.nextLayerHeight, 0f);
					// i counts only the layers added in this call, so growing from 3 to 5 names
					// them Layer1 and Layer2.
					layerBuilding.name = string.Format("{0}_Layer{1}", this.layerBuildingPrefab.name, i);
					Building.BoundsAccumulator accumulator = new Building.BoundsAccumulator();
					foreach (Renderer renderer in layerBuilding.gameObject.GetComponentsInChildren<Renderer>())
					{
						Building.EncapsulateRendererBounds(renderer, accumulator);
					}
					// For example, a layer whose renderers span y 0 to 3 raises the next layer's
					// base by 3.
					this.nextLayerHeight += accumulator.CombinedBounds.size.y;
					layerBuilding.SetBuildingStage(this.Stage);
					this.layerBuildings.AddLast(layerBuilding);
					this.layerNum++;
					i++;
				}
				return;
			}
			if (count < this.layerNum)
			{
				int num2 = this.layerNum - count;
				for (int j = 0; j < num2; j++)
				{
					LayerBuilding value = this.layerBuildings.Last.Value;
					// The next height drops back to the removed layer's base, so a later add
					// reuses its slot.
					this.nextLayerHeight = value.transform.localPosition.y;
					this.layerBuildings.RemoveLast();
					UnityEngine.Object.Destroy(value.gameObject);
					this.layerNum--;
				}
			}
		}

		private static void EncapsulateRendererBounds(Renderer renderer, Building.BoundsAccumulator accumulator)
		{
			// Particle renderers are left out of the layer's size.
			if (!(renderer is ParticleSystemRenderer))
			{
				Bounds bounds = renderer.bounds;
				if (bounds.size == Vector3.zero && bounds.center != renderer.transform.position)
				{
					bounds = Building.TransformBounds(renderer.transform.localToWorldMatrix, bounds);
				}
				// The first renderer seeds the box, and later ones grow it through their min and
				// max corners.
				bool hasBounds = accumulator.HasBounds;
				if (!hasBounds)
				{
					accumulator.CombinedBounds = bounds;
					accumulator.HasBounds = true;
				}
				else
				{
					accumulator.CombinedBounds.Encapsulate(bounds.min);
					accumulator.CombinedBounds.Encapsulate(bounds.max);
				}
			}
		}

		private static Bounds TransformBounds(Matrix4x4 matrix, Bounds bounds)
		{
			// Summing the absolute mapped axis extents gives the axis-aligned box around the
			// transformed one; for example, a 90° turn about y swaps the x and z extents.
			Vector3 center = matrix.MultiplyPoint(bounds.center);
			Vector3 extents = bounds.extents;
			Vector3 vector = matrix.MultiplyVector(new Vector3(extents.x, 0f, 0f));
			Vector3 vector2 = matrix.MultiplyVector(new Vector3(0f, extents.y, 0f));
			Vector3 vector3 = matrix.MultiplyVector(new Vector3(0f, 0f, extents.z));
			extents.x = Mathf.Abs(vector.x) + Mathf.Abs(vector2.x) + Mathf.Abs(vector3.x);
			extents.y = Mathf.Abs(vector.y) + Mathf.Abs(vector2.y) + Mathf.Abs(vector3.y);
			extents.z = Mathf.Abs(vector.z) + Mathf.Abs(vector2.z) + Mathf.Abs(vector3.z);
			return new Bounds
			{
				center = center,
				extents = extents
			};
		}

		private class BoundsAccumulator
		{
			public bool HasBounds;

			public Bounds CombinedBounds;
		}

		public LayerBuilding layerBuildingPrefab;

		public int layerNum = 0;

		public LinkedList<LayerBuilding> layerBuildings = new LinkedList<LayerBuilding>();

		/// <summary>
		/// Local y at which the next added layer is placed.
		/// </summary>
		private float nextLayerHeight;

		private BuildingStage stage;
	}
}
