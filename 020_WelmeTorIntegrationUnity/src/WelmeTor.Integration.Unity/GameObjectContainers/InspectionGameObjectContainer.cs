/*
 * Turns each whole mesh of MeshContainer into its own GameObject under the layer's object, then
 * records it in the Scene's group for GroupId, maps that group to the layer controller and adds it
 * to the sequence list with the four normalised times.
 */
using UnityEngine;

namespace WelmeTor.Integration.Unity
{
	public class InspectionGameObjectContainer : IGameObjectContainer
	{
		public Scene Scene;
		public int GroupId;

		/// <summary>
		/// Submeshes should have their own groups, however, they are combined with other sub meshes.
		/// This makes masking difficult.
		/// </summary>
		public MeshContainer MeshContainer;
		public Vector3 Position;
		public Vector3 LookUp1;
		public Vector3 LookUp2;
		public Vector3 Scale;
		public float NormalisedStartTime;
		public float NormalisedEndTime;
		public float NormalisedRemoveStartTime;
		public float NormalisedRemoveEndTime;

		public void BuildGameObjects(LayerController layerController)
		{
			foreach (var mesh in MeshContainer.GetMeshAsWholeMeshes())
			{
				ProcessMesh(layerController, mesh);
			}
		}

		public void ProcessMesh(LayerController layerController, Mesh mesh, bool subMesh = false)
		{
			// Every object built from one container shares the GroupId as its name.
			var gameObject = new GameObject(GroupId.ToString());

			gameObject.transform.position = Position;
			gameObject.transform.rotation = Quaternion.LookRotation(LookUp1, LookUp2);
			gameObject.transform.localScale = Scale;

			// With worldPositionStays false, the position, rotation and scale set above are kept
			// as local values relative to the layer object.
			gameObject.transform.SetParent(layerController.GameObject.transform, false);

			var meshFilter = gameObject.AddComponent<MeshFilter>();
			meshFilter.sharedMesh = mesh;

			// BuildGameObjects never passes subMesh, so it is false on that path.
			Scene.AddToGroup(GroupId, gameObject, subMesh);
			Scene.MapToLayerController(GroupId, layerController);
			Scene.SequenceList.AddObject(gameObject, NormalisedStartTime, NormalisedEndTime, NormalisedRemoveStartTime, NormalisedRemoveEndTime);
		}
	}
}
