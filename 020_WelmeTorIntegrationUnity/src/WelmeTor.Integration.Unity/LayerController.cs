/*
 * Collects the object containers for one layer. BuildGameObject creates the layer's object under
 * Parent and lets each container add its objects beneath it, then activates the layer only if
 * every Visibility entry is true. SetVisibility changes only names already present in Visibility
 * and does nothing before the object is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WelmeTor.Integration.Unity
{
	public class LayerController
	{
		public GameObject Parent;
		public GameObject GameObject;
		public List<string> Names = new List<string>();
		public Dictionary<string, bool> Visibility = new Dictionary<string, bool>();

		public readonly List<IGameObjectContainer> _gameObjectContainers = new List<IGameObjectContainer>();
		public readonly Dictionary<Guid, LayerController> ProjectLayers = new Dictionary<Guid, LayerController>();

		public LayerController(GameObject parent)
		{
			Parent = parent;
		}

		public void SetVisibility(string name, bool status)
		{
			if (GameObject == null)
			{
				return;
			}

			if (!Visibility.ContainsKey(name))
			{
				return;
			}

			if (Visibility[name] == status)
			{
				return;
			}

			Visibility[name] = status;

			// True only when all entries are true; an empty Visibility counts as visible, and a
			// single false hides the whole layer.
			var active = Visibility.Values.Aggregate(true, (current, visibility) => current & visibility);

			GameObject.SetActive(active);
		}

		public void AddGameObjectContainer(IGameObjectContainer gameObjectContainer)
		{
			_gameObjectContainers.Add(gameObjectContainer);
		}
        
		public void BuildGameObject()
		{
			GameObject = new GameObject();

			// With 30 or more names, the joined text is at least 58 characters long and is cut to
			// its first 20; shorter lists keep the full joined text.
			var nameArray = Names.ToArray();
			//We have a hard time compressing our layernames here.
			//GameObject names cannot be more than 63 characters so we trim the name if necessary
            var compressedName = nameArray.Length >= 30 ? String.Join(", ", nameArray).Substring(0, 20) : String.Join(", ", nameArray); 
			
			GameObject.name = compressedName;
			GameObject.transform.parent = Parent.transform;

			// GameObject must already exist here because each container parents its objects to it.
			foreach(var container in _gameObjectContainers)
			{
				container.BuildGameObjects(this);
			}

			var active = Visibility.Values.Aggregate(true, (current, visibility) => current & visibility);

			GameObject.SetActive(active);
		}
	}
}
