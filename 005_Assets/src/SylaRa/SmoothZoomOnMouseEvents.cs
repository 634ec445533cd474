/*
 * Turns wheel and double-click zooms into a timed zoom animation. Start attaches OnValidateZoom to
 * the control; for those triggers it picks a whole-number target and calls SetZoom, which records
 * the start and target zoom and hooks OnMapUpdated. Each map update advances progress by elapsed
 * time, applies the interpolated zoom and redraws, until progress reaches one and the handler
 * unhooks itself.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsDemos
{
	[DemoInfoAttribute("Smooth Zoom On Mouse Events", typeof(OnlineMapsControlBase), true)]
	[AddComponentMenu("SylaRa/Online Maps/Plugins/SmoothZoomOnMouseEvents")]
	public class SmoothZoomOnMouseEvents:MonoBehaviour
	{
		public float duration = 0.3f;

		public OnlineMaps map;

		private float fromZoom;
		private float toZoom;
		private float progress;
		private bool isAnim;
		private OnlineMapsControlBase control;
		private Vector2 inputPosition;
		private float lastTime;

		private void OnMapUpdated()
		{
			if (!isAnim)
			{
				map.OnMapUpdated -= new System.Action(OnMapUpdated);
				return;
			}

			// For example, with duration 0.3 and 0.1 seconds since the last update, progress grows
			// by about 0.33.
			progress += (Time.time - lastTime)/duration;
			lastTime = Time.time;

			if (progress >= 1f)
			{
				progress = 1f;
				isAnim = false;
				map.OnMapUpdated -= new System.Action(OnMapUpdated);
			}

			float z = Mathf.Lerp(fromZoom, toZoom, progress);
			if (control.zoomMode == ZoomAnchor.center) map.floatZoom = z;
			else control.ZoomOnPoint(z - map.floatZoom, inputPosition);
			map.Redraw();
		}

		private bool OnValidateZoom(ZoomTrigger type, float value)
		{
			if (type != ZoomTrigger.wheel && type != ZoomTrigger.doubleClick) return true;

			float z = map.floatZoom;
			// During an animation, a new step starts from the pending target, so quick repeated
			// inputs add up.
			if (isAnim) z = toZoom;
			int op = 1;
			if (type == ZoomTrigger.wheel && map.floatZoom > value) op = -1;
			// For example, zoom 3.4 stepping up gives 4.4, rounded to 4.
			z = Mathf.RoundToInt(z + op);

			SetZoom(z);
			return false;
		}

		private void SetZoom(float zoom)
		{
			fromZoom = map.floatZoom;
			toZoom = zoom;
			if (map.zoomRange != null) toZoom = map.zoomRange.ClampToBounds(toZoom);

			progress = 0f;
			inputPosition = control.GetInputPosition();
			isAnim = true;
			lastTime = Time.time;
			// Removing before adding keeps the handler subscribed once when zooms restart
			// mid-animation.
			map.OnMapUpdated -= new System.Action(OnMapUpdated);
			map.OnMapUpdated += new System.Action(OnMapUpdated);
			map.Redraw();
		}

		private void Start()
		{
			if (map == null) map = GetComponent<OnlineMaps>();
			if (map == null) map = OnlineMaps.instance;

			control = map.control;
			control.OnValidateZoom += new System.Func<ZoomTrigger, float, bool>(OnValidateZoom);
		}
	}
}
