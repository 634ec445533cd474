/*
 * Tree view row for video path data that shows its button group only while selected, and raises
 * SelectionChanged with the row's item when its remove button is clicked.
 */
using UnityEngine.Events;
using System;
using UnityEngine;
using Battlehub.UIControls;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.Simulation
{
	public class TreeViewItem_VideoPath : TreeViewItem
	{
		public GameObject buttons;
		public Button remove;

		public event EventHandler<VideoPathEventArgs> SelectionChanged;

		private void OnEnable () {
			// OnDisable clears the listeners, so re-enabling the row adds the handler once instead
			// of stacking duplicates.
			remove.onClick.AddListener(RemoveElement);
		}

		private void OnDisable () {
			remove.onClick.RemoveAllListeners();
		}

		private void OnDestroy () {
			remove.onClick.RemoveAllListeners();
		}

		void RemoveElement() {
			// The args carry null when Item is not VideoPathData.
			SelectionChanged?.Invoke (this, new VideoPathEventArgs(Item as VideoPathData));
		}

		public override bool IsSelected {
			set {
                buttons.SetActive(value);
                base.IsSelected = value;
			}
			get {
				return base.IsSelected;
			}
		}

    }

}
