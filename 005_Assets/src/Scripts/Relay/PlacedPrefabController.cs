/*
 * Sets up hover and selection styling for a placed prefab and keeps the scaffolding total of all
 * placed instances in a static counter, shown through a global UI value. Init disables the
 * prefab's colliders. When a separate hover and collision copy is given, each of its mesh
 * renderers gets a mesh collider on the walkable layer and a hidden hover material. Without that
 * copy, hover and selection calls are passed to other style components in the children.
 */
using UnityEngine;
using System.Linq;
using Object = UnityEngine.Object;

namespace WelmeTor.UnityApp
{
	public class PlacedPrefabController : MonoBehaviour, UserGenerateContent.HoverAndSelectionStyle
	{
		private Material _hoverMat, _SelectionMat;
	    private MeshRenderer[] _MeshRenderers;

		private int _scaffoldingCount = 0;
		/// <summary>
		/// Shared by all instances: Init adds each instance's count and OnDestroy subtracts it
		/// again.
		/// </summary>
		private static int TotalScaffolding = 0;

		/// <summary>
		/// Set when there is no hover copy, so style calls are passed down to the children.
		/// </summary>
		private bool styleOverriden = false;

	    private bool _isSelected;

		public void Init(GameObject PrefabInstance, GameObject PrefabInstanceForHoverAndCollision, int scaffoldingCount)
		{
			_scaffoldingCount = scaffoldingCount;
			// Per-instance copies, so setting _HighlightStrength on one instance leaves the shared
			// materials unchanged.
			_hoverMat = new Material(UGCManager.Instance.Hover);
			_SelectionMat = new Material(UGCManager.Instance.Selected);

			//remove all original colliders
			foreach (var c in PrefabInstance.GetComponentsInChildren<Collider>())
			{
				c.enabled = false;
			}

			if (PrefabInstanceForHoverAndCollision == null) 
			{
				styleOverriden = true;
				// The count is added on both paths, so OnDestroy always has a matching
				// subtraction.
				TotalScaffolding += _scaffoldingCount;
				ReactiveStruct.SetGlobalValue("UI", "ScaffoldingText", "Total Scaffolding: " + TotalScaffolding);
				return;
			}

			// remove all the collider and renderer from Prefab for hover and collision, add mesh collider
			foreach (var c in PrefabInstanceForHoverAndCollision.GetComponentsInChildren<Collider>())
			{
				c.enabled = false;
			}

			_MeshRenderers = PrefabInstanceForHoverAndCollision.GetComponentsInChildren<MeshRenderer>().ToArray();
			foreach (var m in _MeshRenderers)
			{
				var originalMF = m.gameObject.GetComponent<MeshFilter>();
				var mc = m.gameObject.GetComponent<MeshCollider>();
				if (mc == null)
					mc = m.gameObject.AddComponent<MeshCollider>();
				mc.enabled = true;
				// A collider on an object without a MeshFilter keeps whatever mesh it already had.
				if (originalMF) 
				{
					mc.sharedMesh = originalMF.sharedMesh;
				}
				m.gameObject.layer = LayerMask.NameToLayer("WalkableUGC");
				m.material = _hoverMat;
				// Renderers start hidden and appear only on hover or selection.
				m.enabled = false;
			}

			TotalScaffolding += _scaffoldingCount;
        	ReactiveStruct.SetGlobalValue("UI", "ScaffoldingText", "Total Scaffolding: " + TotalScaffolding);
		}

	    private void OnDestroy()
		{
			// If Init never ran, the count is 0 and the total does not change.
			TotalScaffolding -= _scaffoldingCount;
        	ReactiveStruct.SetGlobalValue("UI", "ScaffoldingText", "Total Scaffolding: " + TotalScaffolding);
		}

		// Part of UserGenerateContent.HoverAndSelectionStyle interface
		void UserGenerateContent.HoverAndSelectionStyle.SetHoverIntensity(float value, bool hovering, bool hoverStart, bool hoverEnd, UnityEngine.Vector3 point)
		{
			if (styleOverriden) 
			{
				var otherStyles = this.GetComponentsInChildren<UserGenerateContent.HoverAndSelectionStyle>().ToArray();
				foreach (var ot in otherStyles) 
				{
					// GetComponentsInChildren also returns this component, so it is skipped to
					// avoid calling itself endlessly.
					if(ot != (object)this)
						ot.SetHoverIntensity(value, hovering, hoverStart, hoverEnd, point);
				}
				return;
			};

			// Selection styling wins over hover while selected.
			if (_isSelected) return;

			foreach (var mr in _MeshRenderers)
			{
				HoverHandlerManager.UpdateHighlight(_hoverMat, point, true);
				_hoverMat.SetFloat("_HighlightStrength", value);
				mr.material = _hoverMat;
				// An intensity of exactly 0 hides the renderers, and any other value shows them.
				mr.enabled = value == 0 ? false : true;
			}
		}
		void UserGenerateContent.HoverAndSelectionStyle.SetSelectedState(bool isSelected)
		{
			if (styleOverriden) 
			{
				var otherStyles = this.GetComponentsInChildren<UserGenerateContent.HoverAndSelectionStyle>().ToArray();
				foreach (var ot in otherStyles) 
				{
					if(ot != (object)this)
						ot.SetSelectedState(isSelected);
				}
				return;
			}

			_isSelected = isSelected;

			if(_isSelected)
			{
				foreach (var mr in _MeshRenderers)
				{
					Debug.Log("SetSelectedState renderer.enabled = true");
					mr.enabled = true;
					mr.material = _SelectionMat;
				}
				return;
			}

			foreach (var mr in _MeshRenderers)
			{
				// Deselecting hides every renderer. The hover material comes back on the next
				// hover call.
				mr.enabled = _isSelected;
			}
		}
	}
}
