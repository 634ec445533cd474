/*
 * Fills detail layer 0 of the attached terrain with random densities, but only at cells where a
 * short downward raycast first hits this terrain's own collider. It then creates a child GPU
 * Instancer detail manager for the terrain and adjusts that manager's detail prototypes. The
 * detail layer is written before the manager is set up.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation;

public class BridgeTerrain : MonoBehaviour
{
	public void Generate()
	{
		Terrain component = GetComponent<Terrain>();
		TerrainData terrainData = component.terrainData;
		TerrainCollider component2 = component.GetComponent<TerrainCollider>();
		// Unity detail arrays are indexed [y, x], which is why cells are written as detailLayer[j,
		// i].
		int[,] detailLayer = terrainData.GetDetailLayer(0, 0, terrainData.detailResolution, terrainData.detailResolution, 0);
		for (int i = 0; i < terrainData.detailWidth; i++)
		{
			for (int j = 0; j < terrainData.detailHeight; j++)
			{
				// Maps a cell to a local offset; for example, i = 256 of width 512 on a 1000-unit
				// terrain gives x = 500.
				Vector3 vector = new Vector3((float)i / (float)terrainData.detailWidth * terrainData.size.x, 0f, (float)j / (float)terrainData.detailHeight * terrainData.size.z);
				Vector3 vector2 = terrainData.bounds.min + vector + component.GetPosition();
				float num2 = component.SampleHeight(vector2);
				vector2 += new Vector3(0f, num2 + 1f, 0f);
				// The ray starts 1 unit above the sampled height. A cell whose ray first hits
				// another collider keeps its existing value.
				if (Physics.Raycast(new Ray(vector2, new Vector3(0f, -1f, 0f)), out var hitInfo, 10f) && hitInfo.collider == component2)
				{
					// The integer Random.Range excludes its upper bound, so densities are 2 to 7.
					detailLayer[j, i] = Random.Range(2, 8);
				}
			}
		}
		terrainData.SetDetailLayer(0, 0, 0, detailLayer);
		GameObject obj = new GameObject("GPUInstanceDetailManager")
		{
			transform = 
			{
				parent = base.transform
			}
		};
		GPUInstancer.GPUInstancerDetailManager gPUInstancerDetailManager = obj.gameObject.AddComponent<GPUInstancer.GPUInstancerDetailManager>();
		gPUInstancerDetailManager.isOcclusionCulling = false;
		GPUInstancer.GPUInstancerAPI.SetupManagerWithTerrain(gPUInstancerDetailManager, component);
		GPUInstancer.GPUInstancerAPI.InitializeGPUInstancer(gPUInstancerDetailManager, singleCamera: true);
		foreach (GPUInstancer.GPUInstancerPrototype prototype in gPUInstancerDetailManager.prototypeList)
		{
			GPUInstancer.GPUInstancerDetailPrototype detailPrototype = prototype as GPUInstancer.GPUInstancerDetailPrototype;
			// Prototypes that are not detail prototypes are skipped.
			if (!(detailPrototype == null))
			{
				detailPrototype.maxDistance = 150f;
				detailPrototype.useCustomHealthyDryNoiseTexture = false;
				detailPrototype.isShadowCasting = false;
			}
		}
	}
}
