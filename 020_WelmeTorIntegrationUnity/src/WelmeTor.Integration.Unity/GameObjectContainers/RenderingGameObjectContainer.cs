/*
 * Builds a parent object holding the merged single-submesh mesh in a MeshFilter and MeshCollider,
 * plus a child with an .r suffix that renders the multi-submesh mesh with materials requested from
 * the Scene; both go on the Inspection layer.
 */
using UnityEngine;

namespace WelmeTor.Integration.Unity
{
	public class RenderingGameObjectContainer : IGameObjectContainer
	{
		public Scene Scene;
		public SubMeshContainer SubMeshContainer;
		public int[] MaterialIds;

		/// <summary>
		/// Shared by every instance, so each built object gets a distinct number, starting at 1,
		/// that serves as its name and as its key in Scene._renderingMeshes.
		/// </summary>
		static int meshCounter = 0;

		public void BuildGameObjects(LayerController layerController)
		{
			meshCounter++;
			var gameObject = new GameObject(meshCounter.ToString());

			Scene._renderingMeshes[meshCounter] = gameObject;

			gameObject.transform.parent = layerController.GameObject.transform;

			var materials = new Material[MaterialIds.Length];

			for (int l = 0; l < MaterialIds.Length; l++)
			{
				// One material per MaterialIds entry, kept in the same order.
				materials[l] = Scene.OnRequestMaterial.Invoke(Scene, MaterialIds[l]);
			}

			var mesh = SubMeshContainer.GetMeshAsWholeMesh();

			var meshFilter = gameObject.AddComponent<MeshFilter>();
			meshFilter.sharedMesh = mesh;

			var meshCollider = gameObject.AddComponent<MeshCollider>();
			meshCollider.sharedMesh = mesh;

			gameObject.layer = LayerMask.NameToLayer("Inspection");

			//Cannot apply multiple meshfilters to parent
			var parent = gameObject;
			gameObject = new GameObject(meshCounter.ToString() + ".r");
			meshFilter = gameObject.AddComponent<MeshFilter>();
			meshFilter.sharedMesh = SubMeshContainer.GetMesh();

			var meshRenderer = gameObject.AddComponent<MeshRenderer>();
			meshRenderer.sharedMaterials = materials;

			// Must come after the MeshRenderer is added and its materials are set, because
			// RegisterMeshFilter returns early without a renderer and appends its line material
			// after the existing ones.
			EdgeGen.RegisterMeshFilter(meshFilter);

			gameObject.layer = LayerMask.NameToLayer("Inspection");
			gameObject.transform.parent = parent.transform;
		}
	}
}
