/*
 * Builds a Battlehub virtualizing tree view at startup and fills it with the scene nodes from the
 * catalog of a VeldeVoCallback found in the scene. Awake creates the tree from the prefab and
 * hooks row binding and expansion, and OnEnable then loads the root items. Each row shows a node's
 * type name, colored by whether the node is active, with a toggle bound to IsActive. Children are
 * supplied only when a row expands, and NodifyActive recolors a row that is already shown.
 */
namespace WelmeTor.UnityApp.Simulation
{
	using Battlehub.RTEditor;
	using Battlehub.UIControls;
	using Battlehub.Utils;
	using System.Collections;
	using System.Linq;
	using TMPro;
	using UnityEngine;

	public class PMLayerViewImpl : MonoBehaviour
	{
		public static PMLayerViewImpl Instance;
		/// <summary>
		/// Makes ApplySelection return at once if it is entered again while it is still assigning
		/// the selection.
		/// </summary>
		private bool isSelectionChanging;
		private PMLayerView view;
		private VeldeVoCallback softCallback;
		private VirtualizingTreeView treeView;

		private void ApplySelection(IEnumerable items)
		{
			if (isSelectionChanging)
			{
				return;
			}
			isSelectionChanging = true;
			// A null input becomes an empty array, so the selection is cleared, and any items that
			// are not SceneNode are dropped.
			items = items ?? new SceneNode[0];
			var selectedItems = items.OfType<SceneNode>().ToArray();
			treeView.SelectedItems = selectedItems;
			isSelectionChanging = false;
		}

		private void Awake()
		{
			Instance = this;
			softCallback = FindObjectOfType<VeldeVoCallback>();
			view = GetComponent<PMLayerView>();
			if (!view.treeViewPrefab)
			{
				Debug.LogError("Set TreeViewPrefab field");
				return;
			}

			// Falls back to this object's own transform when no tree panel is set.
			Transform parent = view.treePanel != null ? view.treePanel : transform;
			treeView = Instantiate(view.treeViewPrefab, parent).GetComponent<VirtualizingTreeView>();
			treeView.name = "HierarchyTreeView";
			treeView.CanSelectAll = false;
			treeView.SelectOnPointerUp = true;
			treeView.transform.Stretch();
			treeView.ItemDataBinding += OnItemDataBinding;
			treeView.ItemExpanding += OnItemExpanding;
		}

		private void RefreshTree()
		{
			SetTreeItems();
		}

		private void OnEnable()
		{
			RefreshTree();
		}

		public virtual void NodifyActive(SceneNode item, bool isActive)
		{
			var treeViewItem = treeView.GetTreeViewItem(item);
			// Nodes without a shown row are skipped, and their color is set instead when
			// OnItemDataBinding binds the row.
			if (treeViewItem == null)
			{
				return;
			}

			var label = treeViewItem.ItemPresenter.GetComponentsInChildren<TextMeshProUGUI>(true)
				.FirstOrDefault(i => i.name == "Label");
			label.color = isActive ? view.enabledItemColor : view.disabledItemColor;
		}

		private void SetTreeItems(bool selectFirst = true)
		{
			// Only catalog values become root rows, and deeper nodes arrive through
			// OnItemExpanding.
			var items = softCallback.Catalog.Values;
			treeView.SetItems(items, selectFirst);
		}

		private void OnItemExpanding(object sender, VirtualizingItemExpandingArgs e)
		{
			var item = (SceneNode)e.Item;
			if (item.HasChildEntries())
			{
				e.Children = item.EnumerateChildren();
				ApplySelection(treeView.SelectedItems);
			}
			else
			{
				e.Children = new SceneNode[0];
			}
		}

		private void OnItemDataBinding(object sender, VirtualizingTreeViewItemDataBindingArgs e)
		{
			var item = (SceneNode)e.Item;
			if (item == null)
			{
				return;
			}

			var label = e.ItemPresenter.GetComponentsInChildren<TextMeshProUGUI>(true).FirstOrDefault(i => i.name == "Label");
			label.text = item.ComTypeName;
			label.color = item.IsActive ? view.enabledItemColor : view.disabledItemColor;

			// Binds the row's toggle to the node's IsActive property with no label.
			e.ItemPresenter.GetComponentsInChildren<BoolEditor>(true).FirstOrDefault().Init(item, Strong.PropertyInfo((SceneNode x) => x.IsActive, null), "");
			e.CanEdit = false;
			// This flag decides whether the row can expand and so reach OnItemExpanding.
			e.HasChildren = item.HasChildEntries();
			e.CanDrag = false;
		}
	}
}
