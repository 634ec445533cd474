/*
 * Makes a tree view row for viewport data that shows its button group only while selected. Clicks
 * on its remove and refresh buttons are turned into events that carry the row's item.
 */
using System;
using Battlehub.UIControls;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.Simulation {

	public class TreeViewItem_ViewportNode : TreeViewItem {

		public GameObject buttons;

		public Button remove;

		public Button refresh;

		private TreeView _treeView;

		private TreeView treeView {
			get {
				if ( _treeView == null ) _treeView = GetComponentInParent<TreeView>();
				return _treeView;
			}
		}

		public event EventHandler<ViewportEventArgs> ViewportRefreshed;

		public event EventHandler<ViewportEventArgs> ViewportRemoved;

		public virtual bool SelectionState {     
			get { return IsSelected; }
			set {
				// Shows the buttons only while the row is selected.
				buttons.SetActive(value);
				IsSelected = value; 
			}
		}

		void OnEnable() {
			remove.onClick.AddListener(Remove);
			refresh.onClick.AddListener(Refresh);
		}

		void OnDisable() {
			// Clears the click listeners on disable, so re-enabling does not add them twice.
			OnDestroy();
		}

		void OnDestroy() {
			remove.onClick.RemoveAllListeners();
			refresh.onClick.RemoveAllListeners();
		}

		private void Refresh() {
			// The payload is null when Item is not a ViewportData.
			ViewportRefreshed?.Invoke( this, new ViewportEventArgs( Item as ViewportData ) );
		}

		private void Remove() {
			ViewportRemoved?.Invoke( this, new ViewportEventArgs( Item as ViewportData ) );
		}
	}

}
