/*
 * Asks the Scene to instantiate the prefab by type and index, then rescales, rotates, names and
 * parents the result; nothing further happens if instantiation returns null.
 */
using WelmeTor.Format.Resources.Geometry;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace WelmeTor.Integration.Unity
{
	public class PrefabObjectContainer : IGameObjectContainer
	{
		public Prefab Prefab;
		public Scene Scene;
		public int Index;

		public void BuildGameObjects(LayerController layerController)
		{
			
			var gameObject = Scene.InstantiateRPC(Prefab.PrefabType, Index, 
				new Vector3(Prefab.Position.X, Prefab.Position.Y, Prefab.Position.Z));

			if (gameObject == null)
			{
				return;
			}

			// Uniform scale that makes the measured height equal Prefab.Height; for example, a
			// Height of 3 over a bounds height of 1.5 gives 2. The bounds are measured before this
			// scale is applied.
			var scale = Prefab.Height / Boundings.GetBounds(gameObject).size.y;

			gameObject.transform.position = new Vector3(Prefab.Position.X, Prefab.Position.Y, Prefab.Position.Z);
			gameObject.transform.localScale = new Vector3(scale, scale, scale);
			gameObject.transform.Rotate(new Vector3(0, Prefab.Rotation, 0));
			gameObject.name = Prefab.PrefabType.ToString();
			gameObject.transform.parent = layerController.GameObject.transform;
		}
	}
}
