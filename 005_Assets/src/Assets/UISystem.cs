/*
 * A reference-counted singleton owns an EventSystem and a screen-space canvas, built on the first
 * RegisterUsage and destroyed when the count falls to zero. CreateSidePanel adds a dark panel to
 * that canvas or to a given root. It returns a UIContext that holds the panel and, for the shared
 * canvas, a release of the usage.
 */
using Newtonsoft.Json;
using UIFromCode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIFromCode {
	public class UISystem : MonoBehaviour {
		private static int _refCount;
		private static UISystem _global;

		private GameObject _canvasRoot;

		public static UIContext CreateSidePanel(bool leftSide, int size = 350, GameObject canvasRootArg = null) {
			var canvasRoot = canvasRootArg;
			if (canvasRoot == null) {
				var system = RegisterUsage();
				canvasRoot = system.GetCanvasRoot();
			}
			
			GameObject panelRoot = new GameObject();
			panelRoot.name = "Sidebar Root";
			RectTransform rect = panelRoot.AddComponent<RectTransform>();

			var panelBackground = panelRoot.AddComponent<Image>();
			panelBackground.color = new Color32(34, 34, 34, 255);
			
			var ctx = new UIContext(panelRoot, true, true);
			ctx.DestroyOnClear(panelRoot);
			
			// if we don't have an explicit canvas root intern a usage of UISystem and do some work
			if (canvasRootArg == null) {
				// Only the shared canvas takes a usage, so only then is the release tied to the
				// context; a caller-supplied root is not counted.
				ctx.DisposeOnClear(new CallOnDispose(UnregisterUsage));
			}

			panelRoot.transform.SetParent(canvasRoot.transform, false);
			rect.sizeDelta = new Vector2(size, 0);

			if (leftSide) {
				rect.anchorMin = Vector2.zero;
				rect.anchorMax = new Vector2(0, 1);
			} else {
				// Anchored to the right edge with a bottom-left pivot, an offset of -size puts the
				// left edge size units in from the right, so with 350 the panel spans the last 350
				// units.
				rect.anchorMin = new Vector2(1, 0);
				rect.anchorMax = new Vector2(1, 1);
				rect.anchoredPosition = new Vector2(-size, 0);
			}
			
			rect.pivot = new Vector2(0f, 0f);
			VerticalLayoutGroup group = panelRoot.GetComponent<VerticalLayoutGroup>();
			group.spacing = 0;
			group.padding = new RectOffset(0, 0, 0, 0);
			group.childAlignment = TextAnchor.UpperLeft;
			group.childControlWidth = true;
			group.childControlHeight = true;
			group.childScaleWidth = false;
			group.childScaleHeight = false;
			group.childForceExpandWidth = true;
			group.childForceExpandHeight = false;
			return ctx;
		}

		/// <summary>
		/// AddComponent runs OnEnable at once, which sets _global, so the new instance is returned
		/// in the same call.
		/// </summary>
		public static UISystem RegisterUsage() {
			if (_global == null) {
				var tmp = new GameObject();
				tmp.name = "_UISystem (UIFromCode)";
				tmp.AddComponent<UISystem>();
			}

			_refCount++;
			return _global;
		}

		public static void UnregisterUsage() {
			_refCount--;
			if (_refCount <= 0 && _global != null) {
				// Destroying the component triggers OnDisable, which also removes the canvas and
				// the host GameObject.
				Destroy(_global);
				_global = null;
			}
		}

		public GameObject GetCanvasRoot() {
			return _canvasRoot;
		}

		private void OnEnable() {
			gameObject.AddComponent<EventSystem>();
			gameObject.AddComponent<StandaloneInputModule>();
			gameObject.AddComponent<BaseInput>();

			_canvasRoot = new GameObject();
			_canvasRoot.name = "_UI (UIFromCode)";
			Canvas c = _canvasRoot.AddComponent<Canvas>();
			c.renderMode = RenderMode.ScreenSpaceCamera;

			CanvasScaler cs = _canvasRoot.AddComponent<CanvasScaler>();
			cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			// The reference resolution is 1536x864 with full height matching, so scale follows
			// screen height only: 1080 pixels tall gives 1.25.
			cs.referenceResolution = new Vector2(1920, 1080) * 0.8f;
			cs.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
			cs.matchWidthOrHeight = 1f;

			_canvasRoot.AddComponent<GraphicRaycaster>();
			_global = this;
		}

		private void OnDisable() {
			Destroy(_canvasRoot);
			Destroy(gameObject);
		}
	}
}
