/*
 * A tree view row for a video node that shows its action buttons while its Toggle is on and turns
 * each button click into an event carrying the row's item as VideoNodeData. Listeners are attached
 * in OnEnable and removed in OnDisable, which OnDestroy also calls.
 */
using System;
using Battlehub.UIControls;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.Simulation
{
	public class TreeViewItem_VideoNode : TreeViewItem
	{
		public GameObject buttons;

		public Button addBefore;

		public Button addAfter;

		public Button remove;

		public Button refresh;

		public event EventHandler<VideoNodeEventArgs> AddBeforeRequested;

		public event EventHandler<VideoNodeEventArgs> AddAfterRequested;

		public event EventHandler<VideoNodeEventArgs> RemoveRequested;
		public event EventHandler<VideoNodeEventArgs> Refreshed;

		private Toggle mToggle;
		private TreeView mTreeView;
		/// <summary>
		/// Finds the nearest parent TreeView on first use and caches it; a null result is looked up
		/// again on the next access.
		/// </summary>
		private TreeView treeView
		{
			get
			{
				if (mTreeView == null)
				{
					mTreeView = this.GetComponentInParent<TreeView>();
				}
				return mTreeView;
			}
		}

		void OnEnable()
		{
			mToggle = this.GetComponent<Toggle>();
			mToggle.onValueChanged.AddListener(OnValueChanged);
			addBefore.onClick.AddListener(OnAddBeforeClick);
			addAfter.onClick.AddListener(OnAddAfterClick);
			remove.onClick.AddListener(OnRemoveClick);
			refresh.onClick.AddListener(OnRefreshClick);
		}

		private void OnDisable()
		{
			// Clearing here pairs with OnEnable, so re-enabling the row does not add a second copy
			// of each handler.
			this.mToggle.onValueChanged.RemoveAllListeners();
			this.addBefore.onClick.RemoveAllListeners();
			this.addAfter.onClick.RemoveAllListeners();
			this.remove.onClick.RemoveAllListeners();
			this.refresh.onClick.RemoveAllListeners();
		}

		private void OnDestroy()
		{
			OnDisable();
		}

		private void OnValueChanged(bool val)
		{
			buttons.SetActive(val);
			// With ItemsCount 1 the remove button is hidden; with 2 or more it is shown.
			remove.gameObject.SetActive(treeView.ItemsCount != 1);
		}


		private void OnAddBeforeClick()
		{
			// The "as" cast passes null data when the item is not a VideoNodeData.
			if (this.AddBeforeRequested != null)
			{
				this.AddBeforeRequested(this, new VideoNodeEventArgs(this.Item as VideoNodeData));
			}
		}

		private void OnAddAfterClick()
		{
			if (this.AddAfterRequested != null)
			{
				this.AddAfterRequested(this, new VideoNodeEventArgs(this.Item as VideoNodeData));
			}
		}

		private void OnRemoveClick()
		{
			if (this.RemoveRequested != null )
			{
				this.RemoveRequested(this, new VideoNodeEventArgs(this.Item as VideoNodeData));
			}
		}

		private void OnRefreshClick()
		{
			// Refresh follows the same pattern, raising the event only when a handler is
			// subscribed.
			if (this.Refreshed != null)
			{
				this.Refreshed(this, new VideoNodeEventArgs(this.Item as VideoNodeData));
			}
		}
	}
}
