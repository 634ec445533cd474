/*
 * Builds and manages a loaded WelmeTor model as a Unity scene. Build creates three child
 * containers, then runs a CacheReader started with StartCoroutineAsync that calls back
 * OnBuildFinish, while SetStatusProgress reports status changes to listeners. Loaded geometry is
 * registered by group id through AddToGroup and GroupIdMeshDictionary. Lookups create game objects
 * or material ids lazily from inspection meshes when nothing is registered yet. Picking maps a
 * raycast triangle to a group id through VertexLookUp, and hiding collapses a group's vertex
 * ranges to the origin after snapshotting the originals so they can be restored. Layer visibility
 * is forwarded to LayerController instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using WelmeTor.Format;
using WelmeTor.Format.Resources;
using WelmeTor.Integration.Unity.CielaSpike;
using Debug = UnityEngine.Debug;
using Material = UnityEngine.Material;
using Object = UnityEngine.Object;
using Viewport = WelmeTor.Format.Resources.Viewport;

#pragma warning disable 1591

namespace WelmeTor.Integration.Unity
{
	public class Scene : MonoBehaviour
	{
		#region Enum

		/// <summary>
		/// A build moves through Idle, Start, Loading, then Finish and back to Idle.
		/// </summary>
		public enum BuildStatuses
		{
			Idle,
			Start,
			Loading,
			Finish
		}

		#endregion

		#region Delegates

		public delegate void OnBuildStatusChangeHandler(Scene scene);
		public delegate Material OnRequestMaterialHandler(Scene scene, int materialId);

		#endregion

		#region Public

		public BuildStatuses BuildStatus;
		public int Progress { get; internal set; }
		public string ProgressMessage { get; internal set; }
		public OnBuildStatusChangeHandler OnBuildStatusChange;
		public Bounds Bounding { get; internal set; }
		public WelmeTor.Format.WelmeTor WelmeTor { get; internal set; }
		public DateTime StartTime { get; internal set; }
		public DateTime EndTime { get; internal set; }
		public GameObject RenderringMesh { get; internal set; }
		public GameObject InspectionMesh { get; internal set; }
		public GameObject PrefabMesh { get; internal set; }
		public Dictionary<string, Viewport> Viewports { get; internal set; }
		public bool HasSequence { get; internal set; }
		public SequenceList SequenceList { get; internal set; }

		public OnRequestMaterialHandler OnRequestMaterial;

		/// <summary>
		/// Maps a group id to its layer controller and inspection container pairs, used to create
		/// objects or material ids on demand.
		/// </summary>
		public Dictionary<int, List<KeyValuePair<LayerController, InspectionGameObjectContainer>>> GroupIdMeshDictionary = new Dictionary<int, List<KeyValuePair<LayerController, InspectionGameObjectContainer>>>();

		#endregion

		#region Exposed public fields

		/// <summary>
		/// Prefab pools used by InstantiateRPC, one array per prefab type.
		/// </summary>
		[Header("PackObject Prefab")] public GameObject[] PrefabTrees;
		public GameObject[] PrefabShrubs;
		public GameObject[] PrefabVehicles;
		public GameObject[] PrefabPeoples;
		/// <summary>
		/// Replaced by a newly added component on every Build.
		/// </summary>
		public FrameRateMonitor Monitor;
		
		#endregion

		#region Private

		private readonly Stopwatch _timer = new Stopwatch();

		/// <summary>
		/// Whole-object and sub-mesh objects are kept per group in separate maps; only whole
		/// objects are indexed back to their group in _gameObjectGroupMap.
		/// </summary>
		private readonly Dictionary<int, List<GameObject>> _groupGameObjectMap = new Dictionary<int, List<GameObject>>();
		private readonly Dictionary<int, List<GameObject>> _groupGameObjectSubMeshMap = new Dictionary<int, List<GameObject>>();
		private readonly Dictionary<GameObject, int> _gameObjectGroupMap = new Dictionary<GameObject, int>();
		/// <summary>
		/// Cache filled by TryGetMaterialIds.
		/// </summary>
		private readonly Dictionary<int, List<List<int>>> _groupIdMatIdsMap = new Dictionary<int, List<List<int>>>();

		/// <summary>
		/// Together these form a cache of at most 20 mesh triangle arrays, with queue order running
		/// from least to most recently used.
		/// </summary>
		private LinkedList<MeshFilter> _filtersQueue = new LinkedList<MeshFilter>();
		private Dictionary<MeshFilter, int[]> _filtersCache = new Dictionary<MeshFilter, int[]>();

		#endregion

		#region Internal

		/// <summary>
		/// Keyed by the object id from VertexLookUp ranges; _renderingMeshVertices holds the
		/// pre-hide vertex snapshots and is emptied by UnhideAll.
		/// </summary>
		internal readonly Dictionary<int, GameObject> _renderingMeshes = new Dictionary<int, GameObject>();
		internal readonly Dictionary<int, Vector3[]> _renderingMeshVertices = new Dictionary<int, Vector3[]>();
		internal readonly Dictionary<string, List<LayerController>> LayerControllers = new Dictionary<string, List<LayerController>>();

		/// <summary>
		/// Layer name to its last set visibility.
		/// </summary>
		internal readonly Dictionary<string, bool> Layers = new Dictionary<string, bool>();
		private readonly Dictionary<int, LayerController> _welmetorId2LayerController = new Dictionary<int, LayerController>();

		#endregion
		
		/// <summary>
		/// Sets Loading before the reader starts and passes OnBuildFinish as the completion
		/// callback; calling Build again creates new containers and adds another FrameRateMonitor
		/// without removing the earlier ones.
		/// </summary>
		public void Build(WelmeTor.Format.WelmeTor welmetor, bool responsiveLoading = true)
		{
			WelmeTor = welmetor;
			Monitor = gameObject.AddComponent<FrameRateMonitor>();

			OnBuildStart();

			var cacheReader = new CacheReader(WelmeTor);
			SetStatusProgress(BuildStatuses.Loading, 0, null);

			this.StartCoroutineAsync(cacheReader.Read(this, OnBuildFinish, responsiveLoading));
		}

		private void OnBuildStart()
		{
			// Reset before Start so the time logged in OnBuildFinish covers only this build.
			_timer.Reset();
			_timer.Start();
			// Passing through Idle and then Start means listeners always see Start, and also see
			// Idle if a previous build had not returned to Idle.
			SetStatusProgress(BuildStatuses.Idle, 0, null);

			RenderringMesh = new GameObject("Renderring Mesh");
			RenderringMesh.transform.parent = transform;

			InspectionMesh = new GameObject("Inspection Mesh");
			InspectionMesh.transform.parent = transform;

			PrefabMesh = new GameObject("RPC Mesh");
			PrefabMesh.transform.parent = transform;

			Viewports = new Dictionary<string, Viewport>();
			HasSequence = false;
			SequenceList = new SequenceList();

			SetStatusProgress(BuildStatuses.Start, 0, null);
		}

		private void OnBuildFinish()
		{
			_timer.Stop();
			Debug.Log("Loading time: " + _timer.ElapsedMilliseconds);

			// Each of these calls fires OnBuildStatusChange when the status actually changes, so
			// listeners see Finish before the scene returns to Idle.
			SetStatusProgress(BuildStatuses.Finish, 100, null);
			SetStatusProgress(BuildStatuses.Idle, 100, null);
		}

		/// <summary>
		/// Clamps progress to 0..100, so 130 becomes 100 and -5 becomes 0. OnBuildStatusChange
		/// fires only when the status differs from the current one. Progress and message are
		/// updated on every call but raise no event.
		/// </summary>
		internal void SetStatusProgress(BuildStatuses buildStatus, int progress, string message = null)
		{
			if (progress > 100)
			{
				progress = 100;
			}

			if (progress < 0)
			{
				progress = 0;
			}

			Progress = progress;
			ProgressMessage = message;

			if (buildStatus != BuildStatus)
			{
				BuildStatus = buildStatus;

				if (OnBuildStatusChange != null)
				{
					OnBuildStatusChange(this);
				}
			}

			BuildStatus = buildStatus;
		}

		/// <summary>
		/// Duplicates are not filtered out, and sub-mesh objects are not added to
		/// _gameObjectGroupMap.
		/// </summary>
		internal void AddToGroup(int groupId, GameObject go, bool subMesh = false)
		{
			if (subMesh)
			{
				if (!_groupGameObjectSubMeshMap.ContainsKey(groupId))
				{
					_groupGameObjectSubMeshMap[groupId] = new List<GameObject>();
				}
				_groupGameObjectSubMeshMap[groupId].Add(go);
				return;
			}

			if (!_groupGameObjectMap.ContainsKey(groupId))
			{
				_groupGameObjectMap[groupId] = new List<GameObject>();
			}
			_groupGameObjectMap[groupId].Add(go);
			_gameObjectGroupMap[go] = groupId;
		}

		/// <summary>
		/// Returns the cached list if present; otherwise it concatenates the GetMaterials results
		/// of every inspection container in the group, caches them and returns them. A group with
		/// no inspection entry returns false with materialIds null, and an empty entry list caches
		/// nothing and also returns false.
		/// </summary>
		public bool TryGetMaterialIds(int groupId, out List<List<int>> materialIds)
		{
			var found = _groupIdMatIdsMap.TryGetValue(groupId, out materialIds);
			if (found)
				return true;

			//If the material ids are not available, fetch the inspection meshes and look for the ids from the contents
			List<KeyValuePair<LayerController, InspectionGameObjectContainer>> meshes;
			var findInspectionMesh = GroupIdMeshDictionary.TryGetValue(groupId, out meshes);
			if (!findInspectionMesh)
				return false;

			var matIds = new List<List<int>>();
			foreach (var kv in meshes)
			{
				foreach (var matId in kv.Value.MeshContainer.GetMaterials())
				{
					matIds.Add(matId);
				}

				_groupIdMatIdsMap[groupId] = matIds;
			}

			return _groupIdMatIdsMap.TryGetValue(groupId, out materialIds);
		}

		/// <summary>
		/// Looks in the whole-object or sub-mesh map chosen by requireSubMesh. On a miss it runs
		/// every mesh of the group's inspection containers through ProcessMesh, then checks the
		/// same map again, so it returns true only if that processing registered objects for the
		/// group.
		/// </summary>
		public bool TryGetGameObjects(int groupId, out List<GameObject> gameObjects, bool requireSubMesh = false)
		{
			if(requireSubMesh){
				if (_groupGameObjectSubMeshMap.TryGetValue(groupId, out gameObjects))
					return true;
			}
			else
			if (_groupGameObjectMap.TryGetValue(groupId, out gameObjects))
				return true;

			//no game objects in scene
			List<KeyValuePair<LayerController, InspectionGameObjectContainer>> meshes;
			var findInspectionMesh = GroupIdMeshDictionary.TryGetValue(groupId, out meshes);
			if (!findInspectionMesh)
				return false;

			foreach (var kv in meshes)
			{
				var objects = requireSubMesh ? kv.Value.MeshContainer.GetMeshes() : kv.Value.MeshContainer.GetMeshAsWholeMeshes();
				foreach (var mesh in objects)
				{
				    kv.Value.ProcessMesh(kv.Key, mesh, requireSubMesh);
				}
			}

			if (requireSubMesh) {
				return _groupGameObjectSubMeshMap.TryGetValue (groupId, out gameObjects);
			}
			else {
				return _groupGameObjectMap.TryGetValue(groupId, out gameObjects);
			}
		}

		/// <summary>
		/// Returns true when GetProperty returns null, with property taken from its out parameter.
		/// </summary>
		public bool TryGetProperty(int groupId, out Format.Resources.Property property)
		{
			return WelmeTor.GetProperty(out property, groupId) == null;
		}

		/// <summary>
		/// The hit collider must carry a MeshFilter, and its game object's name must parse as an
		/// integer, which is used as the object id; int.Parse throws otherwise.
		/// </summary>
		public bool TryGetGroupId(RaycastHit rayhit, out int groupId)
		{
			var filter = rayhit.collider.GetComponent<MeshFilter>();

			int[] triangles;
			// On a cache hit the filter moves to the back of the queue, so it is the last to be
			// evicted.
			if (_filtersCache.TryGetValue(filter, out triangles))
			{
				_filtersQueue.Remove(filter);
				_filtersQueue.AddLast(filter);
			}
			else
			{
				// At 20 entries the front filter, the least recently used, is dropped before the
				// new one is added.
				if (_filtersQueue.Count == 20)
				{
					_filtersCache.Remove(_filtersQueue.First());
					_filtersQueue.RemoveFirst();
				}
				_filtersQueue.AddLast(filter);

				// Mesh.triangles returns a new copy on every call, so the array is cached per
				// filter.
				triangles = filter.sharedMesh.triangles;
				_filtersCache[filter] = triangles;
			}

			// Each triangle takes three indices, so triangleIndex 7 reads triangles[21], the first
			// vertex of that triangle, which VertexLookUp maps to a group id.
			return VertexLookUp.LookUpObjectId(int.Parse(rayhit.collider.gameObject.name), triangles[rayhit.triangleIndex * 3], out groupId);
		}

		/// <summary>
		/// Each range is (object id, first vertex, last vertex), with -1 meaning through the last
		/// vertex. Unknown groups return false, and ranges whose object id has no rendering mesh
		/// are skipped.
		/// </summary>
		public bool TryHideObject(int groupId, bool modifyCollider = false)
		{
			List<Tuple3<int, int, int>> vertexRanges;

			if (!VertexLookUp.LookUpVertexRanges(groupId, out vertexRanges))
			{
				return false;
			}

			foreach (var range in vertexRanges)
			{
				GameObject renderringmesh;
				if (_renderingMeshes.TryGetValue(range.Item1, out renderringmesh))
				{
					// The visible mesh sits on the first child MeshRenderer's object;
					// Mesh.vertices returns a copy, so the edited array is written back
					// afterwards.
					var mesh = renderringmesh.GetComponentInChildren<MeshRenderer>().GetComponent<MeshFilter>().sharedMesh;
					if (mesh == null) continue;
					var vertices = mesh.vertices;

					Vector3[] originalVertices;
					// The snapshot is taken only on the first hide of this object id, so repeated
					// hides keep the true original for unhiding.
					if (!_renderingMeshVertices.TryGetValue(range.Item1, out originalVertices))
					{
						originalVertices = new Vector3[vertices.Length];
						_renderingMeshVertices[range.Item1] = originalVertices;
						Array.Copy(mesh.vertices, originalVertices, vertices.Length);
					}

					var end = range.Item3;
					// For example, range (3, 10, -1) on a 100-vertex mesh zeroes vertices 10
					// through 99, collapsing their triangles to the origin.
					if (end == -1) end = vertices.Length - 1;
					for (var i = range.Item2; i <= end; i++)
						vertices[i] = Vector3.zero;
					mesh.vertices = vertices;

					if (!modifyCollider) continue;
					// The collider uses the mesh on the root MeshFilter; it is edited the same way
					// and shares the snapshot key with the render mesh.
					mesh = renderringmesh.GetComponent<MeshFilter>().sharedMesh;
					if (mesh == null) continue;
					vertices = mesh.vertices;

					if (!_renderingMeshVertices.TryGetValue(range.Item1, out originalVertices))
					{
						originalVertices = new Vector3[vertices.Length];
						_renderingMeshVertices[range.Item1] = originalVertices;
						Array.Copy(mesh.vertices, originalVertices, vertices.Length);
					}

					end = range.Item3;
					if (end == -1) end = vertices.Length - 1;
					for (var i = range.Item2; i <= end; i++)
						vertices[i] = Vector3.zero;
					mesh.vertices = vertices;

					// Clearing and then reassigning sharedMesh makes the MeshCollider rebuild from
					// the edited vertices.
					renderringmesh.GetComponent<MeshCollider>().sharedMesh = null;
					renderringmesh.GetComponent<MeshCollider>().sharedMesh = mesh;
				}
			}

			return true;
		}

		/// <summary>
		/// Writes back snapshot values only within the group's ranges on the render mesh. Colliders
		/// are not touched and snapshots are kept. The result is true for any group VertexLookUp
		/// knows, even if nothing had been hidden.
		/// </summary>
		public bool TryUnhideObject(int groupId)
		{
			List<Tuple3<int, int, int>> vertexRanges;

			if (!VertexLookUp.LookUpVertexRanges(groupId, out vertexRanges))
			{
				return false;
			}

			foreach (var range in vertexRanges)
			{
				var objectId = range.Item1;
				var start = range.Item2;
				var end = range.Item3;

				Vector3[] origVertices;
				GameObject renderrringMesh;
				if (_renderingMeshVertices.TryGetValue(objectId, out origVertices) && _renderingMeshes.TryGetValue(objectId, out renderrringMesh))
				{
					var meshInstance = renderrringMesh.GetComponentInChildren<MeshRenderer>().GetComponent<MeshFilter>().sharedMesh;
					var vertices = meshInstance.vertices;

					if (end == -1) end = vertices.Length - 1;
					for (var i = start; i <= end; i++)
						vertices[i] = origVertices[i];
					meshInstance.vertices = vertices;
				}
			}

			return true;
		}

		/// <summary>
		/// Restores every snapshotted object on both the root mesh, rebuilding its collider, and
		/// the child render mesh.
		/// </summary>
		public void UnhideAll()
		{
			foreach (var vertices in _renderingMeshVertices)
			{
				var renderrringMesh = _renderingMeshes[vertices.Key];

				var renderringMeshRenderer = renderrringMesh.GetComponent<MeshFilter>().sharedMesh;
				renderringMeshRenderer.vertices = vertices.Value;

				renderrringMesh.GetComponent<MeshCollider>().sharedMesh = null;
				if (!renderrringMesh.activeInHierarchy) //Unity unable to set a sharedMesh to a disabled Mesh Collider
				{
					DestroyImmediate(renderrringMesh.GetComponent<MeshCollider>());
					renderrringMesh.AddComponent<MeshCollider>();
				}
				renderrringMesh.GetComponent<MeshCollider>().sharedMesh = renderringMeshRenderer;

				var mesh = renderrringMesh.GetComponentInChildren<MeshRenderer>().GetComponent<MeshFilter>().sharedMesh;
				mesh.vertices = vertices.Value;
				renderrringMesh.GetComponentInChildren<MeshRenderer>().GetComponent<MeshFilter>().sharedMesh = mesh;
			}
			// After clearing, the next hide takes a fresh snapshot.
			_renderingMeshVertices.Clear();
		}

		/// <summary>
		/// Records the layer controller for an id so TryGetLayers can answer for it.
		/// </summary>
		internal void MapToLayerController(int id, LayerController lc)
		{
			_welmetorId2LayerController[id] = lc;
		}

		/// <summary>
		/// Returns a sorted copy of the known layer names.
		/// </summary>
		public List<string> GetLayers()
		{
			var layers = Layers.Keys.ToList();
			layers.Sort();
			return layers;
		}

		public bool TryGetLayers(int id, out List<string> layers)
		{
			layers = null;
			LayerController lc;
			if(_welmetorId2LayerController.TryGetValue(id, out lc)){
				layers = lc.Names;
				return true;
			}
			return false;
		}

		public bool GetLayerVisibility(string layerName)
		{
			// Unknown layers read as hidden.
			return Layers.ContainsKey(layerName) && Layers[layerName];
		}

		public void SetLayerVisibility(string layerName, bool enable)
		{
			// Layers without controllers are ignored, and their visibility is not recorded.
			if (!LayerControllers.ContainsKey(layerName))
			{
				return;
			}

			Layers[layerName] = enable;
			foreach (var layerController in LayerControllers[layerName])
			{
				layerController.SetVisibility(layerName, enable);
			}
		}

		/// <summary>
		/// Linear interpolation between StartTime and EndTime: with 0 and 1000 ticks, 0.25 gives
		/// 250 ticks.
		/// </summary>
		public DateTime ParseSequenceTime(float normalisedTicks)
		{
			return new DateTime((long)((EndTime.Ticks - StartTime.Ticks) * normalisedTicks + StartTime.Ticks));
		}

		/// <summary>
		/// Picks a prefab of the given type by index modulo its array length, so index 7 with 3
		/// trees uses tree 1. It places the prefab at pos without rotation under PrefabMesh and
		/// names it after the type. A missing or empty array, or any other type, yields null.
		/// </summary>
		internal GameObject InstantiateRPC(Format.Resources.Geometry.Prefab.PrefabTypes type, int index, Vector3 pos)
		{
			GameObject go = null;
			switch (type)
			{
					case Format.Resources.Geometry.Prefab.PrefabTypes.Tree:
						if(PrefabTrees == null || PrefabTrees.Length == 0) { return null; }
						go = Instantiate(PrefabTrees[index % PrefabTrees.Length], pos, Quaternion.identity, PrefabMesh.transform);
						break;
					case Format.Resources.Geometry.Prefab.PrefabTypes.Shrub:
						if(PrefabShrubs == null || PrefabShrubs.Length == 0) { return null; }
						go = Instantiate(PrefabShrubs[index % PrefabShrubs.Length], pos, Quaternion.identity, PrefabMesh.transform);
						break;
					case Format.Resources.Geometry.Prefab.PrefabTypes.Vehicle:
						if(PrefabVehicles == null || PrefabVehicles.Length == 0) { return null; }
						go = Instantiate(PrefabVehicles[index % PrefabVehicles.Length], pos, Quaternion.identity, PrefabMesh.transform);
						break;
					case Format.Resources.Geometry.Prefab.PrefabTypes.People:
						if(PrefabPeoples == null || PrefabPeoples.Length == 0) { return null; }
						go = Instantiate(PrefabPeoples[index % PrefabPeoples.Length], pos, Quaternion.identity, PrefabMesh.transform);
						break;
					default:
						return null;
			}
			go.name = type.ToString();
			return go;
		}
	}
}

#pragma warning restore 1591
