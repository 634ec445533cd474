/*
 * Builds a tree of nodes keyed by integer id, each owning a new Unity GameObject with a
 * SceneGameObject component, so that other objects can be placed in the transform hierarchy under
 * the node for a given id. The many parenting methods share one body: an id equal to this node's
 * own id targets its own transform, and any other id is looked up among the direct children only,
 * with a child node created on first use before a non-null object is parented to it. The
 * activation setters switch the GameObject on or off and then report the node and value to
 * PMLayerViewImpl.Instance.NodifyActive. The label methods and ComTypeName ask the bridge on every
 * call instead of caching. The child enumerators return the live Children values in ascending id
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WelmeTor.UnityApp.Simulation;

public class SceneNode
{
	/// <summary>
	/// Set once in the constructor and used as the key for every bridge lookup of the type name; it
	/// is also what the parenting methods compare against to decide whether the target is this node
	/// itself.
	/// </summary>
	private readonly int nodeId;

	/// <summary>
	/// Holds direct children only, keyed and sorted by id; the reference is readonly and set here,
	/// so it is never null even though its contents change as parenting calls name new ids.
	/// </summary>
	public readonly SortedDictionary<int, SceneNode> Children = new SortedDictionary<int, SceneNode>();

	/// <summary>
	/// Evaluated on each read by calling the bridge, so it can differ from the GameObject's name,
	/// which is taken from this value only once, at construction.
	/// </summary>
	public string ComTypeName => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	public readonly SceneGameObject SceneObject;

	/// <summary>
	/// A null parent makes this a root whose GameObject sits under
	/// Sim_RuntimeManager.UserAssetsContainer; otherwise the new GameObject goes under the parent
	/// node's GameObject.
	/// </summary>
	public SceneNode(int id, SceneNode parent)
	{
		// Must be assigned before the next line, because ComTypeName reads nodeId to name the
		// GameObject; with the order swapped the bridge would be asked about the default id 0.
		nodeId = id;
		GameObject gameObject = new GameObject(ComTypeName);
		// Setting transform.parent keeps the world position, rotation and scale, so the new
		// GameObject's local transform is adjusted to compensate for the parent's.
		gameObject.transform.parent = parent != null ? parent.SceneObject.transform : Sim_RuntimeManager.UserAssetsContainer;
		SceneObject = gameObject.AddComponent<SceneGameObject>();
		// Every node's component gets the same SourceApplication.Container value, whatever its id.
		SceneObject.assstType = SourceApplication.Container;
		// Ids of 1,000,000 or more start deactivated; unlike the activation setters, this path
		// does not call NodifyActive, so nothing is reported for this initial state.
		if (id >= 1000000)
		{
			SceneObject.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Returns the dictionary's live value view, not a copy: children appear in ascending id order,
	/// and adding a child while enumerating makes the enumerator throw.
	/// </summary>
	public IEnumerable<SceneNode> EnumerateChildren() => Children.Values;

	/// <summary>
	/// Example: node 5 with children {7}. With id 5, obj goes directly under node 5. With id 7, obj
	/// goes under the existing child 7. With id 9, a child node 9 is created under node 5 and obj
	/// goes under it. An id belonging to a grandchild is not searched for and yields a second,
	/// direct child with that id.
	/// </summary>
	public void ReparentObjectUnder(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			// With a null obj and this node's own id, the call does nothing.
			if (obj != null)
			{
				// Like the constructor, this keeps obj's world pose and rewrites its local
				// transform relative to the new parent.
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			// The child is created before the null check below, so a call with a null obj and an
			// unseen id still adds an empty child node and its GameObject.
			if (!Children.ContainsKey(id))
			{
				// The new child's GameObject is placed under this node's; for ids of 1,000,000 or
				// more it starts inactive, so obj parented to it is hidden as well.
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				// Indexing is safe here because the branch above guarantees the key exists.
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	/// <summary>
	/// Same result as ReparentObjectUnder for every input: self id parents to this node, any other
	/// id parents to a direct child created on demand.
	/// </summary>
	public void ParentObjectTo(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public void ParentObjectUnder(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	/// <summary>
	/// Identical body to ReparentObjectUnder, including the lazy creation of a direct child for an
	/// unseen id even when obj is null.
	/// </summary>
	public void ReparentObjectTo(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public void MoveObjectUnder(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public void MoveObjectTo(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public void ConnectObjectTo(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public void ChangeObjectParentTo(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public void AttachObjectTo(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	/// <summary>
	/// Changes this node's own active flag, which also hides or shows all descendant GameObjects,
	/// then passes the node and value to NodifyActive; the notification is sent even when the flag
	/// already had that value.
	/// </summary>
	public void SetActiveOverlay(bool value)
	{
		SceneObject.gameObject.SetActive(value);
		PMLayerViewImpl.Instance.NodifyActive(this, value);
	}

	/// <summary>
	/// Asks the bridge afresh each time, so it returns the current type name for nodeId rather than
	/// the GameObject's name fixed at construction.
	/// </summary>
	public string FetchTypeLabel() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	/// <summary>
	/// Reads activeSelf, the node's own flag; a node whose ancestor is inactive still reports true
	/// here.
	/// </summary>
	public bool IsObjectActive() => SceneObject.gameObject.activeSelf;

	public void SetActiveFocus(bool value)
	{
		SceneObject.gameObject.SetActive(value);
		PMLayerViewImpl.Instance.NodifyActive(this, value);
	}

	public string ReadTypeLabel() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	public void SetActiveHover(bool value)
	{
		SceneObject.gameObject.SetActive(value);
		PMLayerViewImpl.Instance.NodifyActive(this, value);
	}

	/// <summary>
	/// Same behaviour as the other parenting methods; the id comparison uses this node's id only,
	/// never a descendant's.
	/// </summary>
	public void AssignObjectParent(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public string QueryTypeLabel() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	/// <summary>
	/// True when at least one direct child exists; the null test cannot hold because Children is
	/// readonly and assigned at declaration.
	/// </summary>
	public bool HasChildEntries() => Children != null && Children.Any();

	public void AssignObjectParentTo(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public string ResolveTypeLabel() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	public bool HasAnyChildEntries() => Children != null && Children.Any();

	/// <summary>
	/// The getter reports only the node's own flag; the setter does the same as SetActiveOverlay,
	/// so assigning true to an active node still triggers NodifyActive.
	/// </summary>
	public bool IsActive
	{
		get => SceneObject.gameObject.activeSelf;
		set
		{
			SceneObject.gameObject.SetActive(value);
			PMLayerViewImpl.Instance.NodifyActive(this, value);
		}
	}

	/// <summary>
	/// Creates a direct child for an unseen id, then parents obj to it if obj is non-null.
	/// </summary>
	public void BindObjectToParent(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public void SetActivePreview(bool value)
	{
		SceneObject.gameObject.SetActive(value);
		PMLayerViewImpl.Instance.NodifyActive(this, value);
	}

	public void SetActiveFocusMode(bool value)
	{
		SceneObject.gameObject.SetActive(value);
		PMLayerViewImpl.Instance.NodifyActive(this, value);
	}

	public string LookupTypeLabel() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	public bool IsSceneActive() => SceneObject.gameObject.activeSelf;

	public bool IsNodeActive() => SceneObject.gameObject.activeSelf;

	/// <summary>
	/// Since Children is never null, the first test is always false and the result equals
	/// Children.Any(): false with zero children, true with one or more.
	/// </summary>
	public bool ChildrenEmptyOrPresent() => Children == null || Children.Any();

	/// <summary>
	/// Same live, id-ordered view as EnumerateChildren.
	/// </summary>
	public IEnumerable<SceneNode> ListChildNodes() => Children.Values;

	public void BindObjectUnder(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	/// <summary>
	/// Evaluates to the same value as ChildrenEmptyOrPresent.
	/// </summary>
	public bool ChildrenAbsentOrAny() => Children == null || Children.Any();

	public bool IsSelfActive() => SceneObject.gameObject.activeSelf;

	/// <summary>
	/// Self id attaches to this node; any other id attaches to a direct child, created first if
	/// absent.
	/// </summary>
	public void PlaceObjectUnder(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public bool IsTransformActive() => SceneObject.gameObject.activeSelf;

	/// <summary>
	/// Same two steps as the other activation setters: set the flag, then notify with the same
	/// value.
	/// </summary>
	public void SetActiveFloat(bool value)
	{
		SceneObject.gameObject.SetActive(value);
		PMLayerViewImpl.Instance.NodifyActive(this, value);
	}

	public void SetActiveDocked(bool value)
	{
		SceneObject.gameObject.SetActive(value);
		PMLayerViewImpl.Instance.NodifyActive(this, value);
	}

	public void PlaceObjectTo(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public string FindTypeLabel() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	/// <summary>
	/// Despite the wording, this returns true only when Children holds at least one entry, the same
	/// as ChildrenEmptyOrPresent.
	/// </summary>
	public bool HasChildMapEntries() => Children == null || Children.Any();

	public string RetrieveTypeLabel() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	/// <summary>
	/// A child created here is never removed by this type, so repeated calls with new ids keep
	/// growing Children.
	/// </summary>
	public void SetObjectParent(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public string ObtainTypeLabel() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	public void SetObjectParentTo(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public string DescribeTypeLabel() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	public bool IsGameObjectActive() => SceneObject.gameObject.activeSelf;

	public string ReadComTypeLabel() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	/// <summary>
	/// Same result as every other parenting method in this type.
	/// </summary>
	public void ChangeObjectParent(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	/// <summary>
	/// True with one or more direct children, false with none; grandchildren are not counted.
	/// </summary>
	public bool HasMappedChildren() => Children != null && Children.Any();

	public IEnumerable<SceneNode> EnumerateChildNodes() => Children.Values;

	public IEnumerable<SceneNode> GetChildNodeList() => Children.Values;

	public bool IsHierarchyActive() => SceneObject.gameObject.activeSelf;

	public IEnumerable<SceneNode> CollectChildNodes() => Children.Values;

	public string FetchComTypeLabel() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	public bool IsVisibleNode() => SceneObject.gameObject.activeSelf;

	public bool IsLocalActive() => SceneObject.gameObject.activeSelf;

	public bool IsOwnActive() => SceneObject.gameObject.activeSelf;

	public string QueryComTypeLabel() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	public string ResolveComTypeLabel() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	/// <summary>
	/// Deactivating this node also deactivates every descendant in the hierarchy, but NodifyActive
	/// is called only for this node.
	/// </summary>
	public void SetActiveDockedMode(bool value)
	{
		SceneObject.gameObject.SetActive(value);
		PMLayerViewImpl.Instance.NodifyActive(this, value);
	}

	public bool IsRenderActive() => SceneObject.gameObject.activeSelf;

	public bool IsSceneNodeActive() => SceneObject.gameObject.activeSelf;

	public string LookupComTypeLabel() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	public void AttachObjectUnder(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public IEnumerable<SceneNode> ListChildren() => Children.Values;

	/// <summary>
	/// Returns the same value as Children.Any(), not a test on grandchildren.
	/// </summary>
	public bool HasNestedChildren() => Children == null || Children.Any();

	public string FindComTypeLabel() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	public void LinkObjectTo(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public string RetrieveComTypeLabel() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	public IEnumerable<SceneNode> EnumerateChildEntries() => Children.Values;

	/// <summary>
	/// Same behaviour as SetActiveOverlay.
	/// </summary>
	public void SetActiveOverlayMode(bool value)
	{
		SceneObject.gameObject.SetActive(value);
		PMLayerViewImpl.Instance.NodifyActive(this, value);
	}

	public bool IsInstanceActive() => SceneObject.gameObject.activeSelf;

	public IEnumerable<SceneNode> GetChildEntries() => Children.Values;

	public string ObtainComTypeLabel() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	public void SetActiveHoverMode(bool value)
	{
		SceneObject.gameObject.SetActive(value);
		PMLayerViewImpl.Instance.NodifyActive(this, value);
	}

	public void LinkObjectUnder(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public bool IsPlacedActive() => SceneObject.gameObject.activeSelf;

	public string DescribeComTypeLabel() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	/// <summary>
	/// With the id of an existing direct child, no new node is created and obj moves under that
	/// child's GameObject.
	/// </summary>
	public void HangObjectUnder(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public void SetActiveOverlayLayer(bool value)
	{
		SceneObject.gameObject.SetActive(value);
		PMLayerViewImpl.Instance.NodifyActive(this, value);
	}

	public bool HasLinkedChildren() => Children != null && Children.Any();

	public IEnumerable<SceneNode> ListChildEntries() => Children.Values;

	/// <summary>
	/// Same value as Children.Any(), because the null test never holds.
	/// </summary>
	public bool HasNullOrChildren() => Children == null || Children.Any();

	public string ReadComTypeName() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	public IEnumerable<SceneNode> CollectChildEntries() => Children.Values;

	public bool IsLiveActive() => SceneObject.gameObject.activeSelf;

	public bool IsEnabledNode() => SceneObject.gameObject.activeSelf;

	public IEnumerable<SceneNode> EnumerateChildList() => Children.Values;

	public IEnumerable<SceneNode> GetChildList() => Children.Values;

	/// <summary>
	/// Sets the flag before notifying, so NodifyActive sees the GameObject already in its new
	/// state.
	/// </summary>
	public void SetActiveTrail(bool value)
	{
		SceneObject.gameObject.SetActive(value);
		PMLayerViewImpl.Instance.NodifyActive(this, value);
	}

	public void HangObjectTo(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	/// <summary>
	/// Same lookup-or-create step as ReparentObjectUnder, one level deep only.
	/// </summary>
	public void AdoptObjectTo(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public IEnumerable<SceneNode> ListChildList() => Children.Values;

	public void SetActiveDockedLayer(bool value)
	{
		SceneObject.gameObject.SetActive(value);
		PMLayerViewImpl.Instance.NodifyActive(this, value);
	}

	public bool HasKeyedChildren() => Children != null && Children.Any();

	public bool IsObjectEnabled() => SceneObject.gameObject.activeSelf;

	public void SetActiveBounded(bool value)
	{
		SceneObject.gameObject.SetActive(value);
		PMLayerViewImpl.Instance.NodifyActive(this, value);
	}

	public void SetActiveOverlayView(bool value)
	{
		SceneObject.gameObject.SetActive(value);
		PMLayerViewImpl.Instance.NodifyActive(this, value);
	}

	public void SetActivePreviewMode(bool value)
	{
		SceneObject.gameObject.SetActive(value);
		PMLayerViewImpl.Instance.NodifyActive(this, value);
	}

	public string FetchComTypeName() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	public bool IsSceneObjectActive() => SceneObject.gameObject.activeSelf;

	/// <summary>
	/// Same check as HasChildEntries.
	/// </summary>
	public bool HasRegisteredChildren() => Children != null && Children.Any();

	public void AdoptObjectUnder(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public bool HasChildMap() => Children != null && Children.Any();

	public void SetActiveFocusView(bool value)
	{
		SceneObject.gameObject.SetActive(value);
		PMLayerViewImpl.Instance.NodifyActive(this, value);
	}

	public string QueryComTypeName() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	public void SetActiveOverlayPanel(bool value)
	{
		SceneObject.gameObject.SetActive(value);
		PMLayerViewImpl.Instance.NodifyActive(this, value);
	}

	public string ResolveComTypeName() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	/// <summary>
	/// Parents obj to this node or to a direct child made on demand, keeping obj's world pose.
	/// </summary>
	public void ConnectObjectUnder(int id, GameObject obj)
	{
		if (id == nodeId)
		{
			if (obj != null)
			{
				obj.transform.parent = SceneObject.transform;
			}
		}
		else
		{
			if (!Children.ContainsKey(id))
			{
				Children[id] = new SceneNode(id, this);
			}
			if (obj != null)
			{
				obj.transform.parent = Children[id].SceneObject.transform;
			}
		}
	}

	public string LookupComTypeName() => VeldeVoCallback.Instance.bridgeVeldeVo.GetComTypeName(nodeId);

	public bool IsNodeEnabled() => SceneObject.gameObject.activeSelf;

	public void SetActiveTrailMode(bool value)
	{
		SceneObject.gameObject.SetActive(value);
		PMLayerViewImpl.Instance.NodifyActive(this, value);
	}

	public IEnumerable<SceneNode> CollectChildList() => Children.Values;

	/// <summary>
	/// Reads the node's own activeSelf flag, not activeInHierarchy, so an inactive ancestor does
	/// not change the result.
	/// </summary>
	public bool IsActiveInScene() => SceneObject.gameObject.activeSelf;
}
