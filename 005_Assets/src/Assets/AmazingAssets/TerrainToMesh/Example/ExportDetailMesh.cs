/*
 * Converts the assigned terrain into a mesh for this object's renderer, then places a copy of each
 * detail prototype at every exported position and scale as a child. All work runs once in Start.
 */
using UnityEngine;
using UnityEngine.Rendering;


namespace AmazingAssets.TerrainToMesh.Example
{
	[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
	public class ExportDetailMesh : MonoBehaviour
	{
		public TerrainData terrainData;

		public int vertexCountHorizontal = 100;
		public int vertexCountVertical = 100;

		private void Start()
		{
			// Without terrain data nothing is built or spawned.
			if (terrainData == null)
				return;

			Mesh mesh = TerrainToMeshExtension.TerrainToMesh(terrainData).ExportMesh(vertexCountHorizontal, vertexCountVertical, Normal.Top, null);
			
			GetComponent<MeshFilter>().sharedMesh = mesh;

			//Create material:
			Material mat = new Material(Shader.Find(TerrainToMeshConstants.shaderUnityDefault));
			GetComponent<Renderer>().sharedMaterial = mat;


			// Uses the same vertex counts as the mesh above.
			DetailPrototypesData[] prototypesData = TerrainToMeshExtension.TerrainToMesh(terrainData).ExportDetailMeshData(vertexCountHorizontal, vertexCountVertical, 1, 1, 8, 1);

			for (int i = 0; i < prototypesData.Length; i++)
			{
				for (int j = 0; j < prototypesData[i].position.Count; j++)
				{
					GameObject go = GameObject.Instantiate(prototypesData[i].detailPrototype.prototype);
					go.transform.position = prototypesData[i].position[j];
					go.transform.localScale = prototypesData[i].scale[j];
					// Passing false keeps the assigned values as local ones, so instances are
					// placed relative to this object.
					go.transform.SetParent(gameObject.transform, false);
				}
			}
		}
	}
}
