using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
	/// <summary>
	/// Draws map markers as uGUI instances of a prefab inside a container.
	/// </summary>
	[AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/uGUIMarkerDrawer")]
	public class uGUIMarkerDrawer : MonoBehaviour
	{
		private static uGUIMarkerDrawer instance;

		/// <summary>
		/// Marker prefab
		/// </summary>
		public GameObject prefab;

		/// <summary>
		/// Canvas
		/// </summary>
		private Canvas canvas;

		/// <summary>
		/// Root object for all markers
		/// </summary>
		public RectTransform container;

		/// <summary>
		/// Gets the camera of the canvas (need for ScreenPointToLocalPointInRectangle method).
		/// </summary>
		private Camera canvasCamera
		{
			get
			{
				if (canvas.renderMode == RenderMode.ScreenSpaceOverlay) return null;
				return canvas.worldCamera;
			}
		}

		private void OnEnable()
		{
			instance = this;
			canvas = container.GetComponentInParent<Canvas>();
		}

		/// <summary>
		/// Standard unity method.
		/// This method is called before the first frame update.
		/// </summary>
		void Start()
		{
			// Now when the object is initialized, create a drawer instance
			OnlineMapsControlBase.instance.markerDrawer = new MarkerScreenDrawer(OnlineMapsControlBase.instance);
		}

		public class MarkerScreenDrawer : MarkerDrawerBase
		{
			private OnlineMapsControlBase control;

			public MarkerScreenDrawer(OnlineMapsControlBase control)
			{
				this.control = control;
				// Add handler
				control.OnDrawMarkers += DrawMarkers;
			}

			public override void Reset()
			{
				// Remove handler
				control.OnDrawMarkers -= DrawMarkers;
				control = null;
			}

			/// <summary>
			/// Draws markers
			/// </summary>
			private void DrawMarkers()
			{
				double tlx, tly, brx, bry;

				// First calculate the coordinates of the corners of the map
				MapControl.GetCorners(out tlx, out tly, out brx, out bry);
				foreach (OnlineMapsMarker marker in OnlineMapsMarkerManager.instance.items) CheckMarker(marker, tlx, tly, brx, bry); // Check every marker
			}

			/// <summary>
			/// Checks the visibility of the label.
			/// </summary>
			/// <param name="marker">Marker</param>
			/// <param name="tlx">Upper left longitude</param>
			/// <param name="tly">Upper left latitude</param>
			/// <param name="brx">Bottom right longitude</param>
			/// <param name="bry">Bottom right latitude</param>
			private void CheckMarker(OnlineMapsMarker marker, double tlx, double tly, double brx, double bry)
			{
				double mx, my;
				marker.GetPosition(out mx, out my);

				// Gets GameObject associated with the marker
				GameObject go = marker["instance"] as GameObject;

				// Checking that marker is not visible
				if (mx < tlx || mx > brx || my < bry || my > tly)
				{
					// If marker is not visible, but it has GameObject, than destroy it
					if (go != null)
					{
						MapGeometry.SafeDestroy(go);
						marker["instance"] = null;
					}
					return; // And complete check
				}

				// If the marker is visible and GameObject does not exist

				if (go == null)
				{
					marker["instance"] = go = Instantiate(instance.prefab); // Create GameObject
					(go.transform as RectTransform).SetParent(instance.container); // Set parent
					go.transform.localScale = Vector3.one; // Set scale to 1
				}

				// Update the position of the label
				Vector2 screenPos = control.GetScreenPosition(mx, my);

				RectTransform rt = go.transform as RectTransform;
				screenPos.y += rt.rect.height / 2f; // Set marker bottom point at coordinates
				RectTransformUtility.ScreenPointToLocalPointInRectangle(rt.parent as RectTransform, screenPos, instance.canvasCamera, out var localPos);
				rt.localPosition = localPos;
			}
		}
	}
}
