/*
 * Base for side-panel pages identified by PageName. Which page is open lives in ReactiveStruct
 * globals under a VRUI or KBUI prefix, and a page shows or hides through its CanvasGroup.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.UI {

[RequireComponent(typeof(CanvasGroup))]
public class UINamedPageBase: MonoBehaviour {
	public string PageName = "";

	private CanvasGroup _group;
	/// <summary>
	/// Cached on first access; RequireComponent makes sure the group exists.
	/// </summary>
	protected CanvasGroup Group {
		get {
			if (_group == null) {
				_group = GetComponent<CanvasGroup>();
			}

			return _group;
		}
	}

	/// <summary>
	/// Keeps the GameObject active and only hides it, stopping input and raycasts.
	/// </summary>
	public virtual void SetActive(bool on) {
		Group.alpha = on ? 1 : 0;
		Group.interactable = on;
		Group.blocksRaycasts = on;
	}

	public virtual bool GetActive() {
		var prefix = UserUIRoot.IsXR(transform) ? "VRUI" : "KBUI";
		// True only when this page is the selected one and the side panel is shown.
		return ReactiveStruct.GetGlobalValue<string>(prefix, "DetailPanelPage") == this.PageName && ReactiveStruct.GetGlobalValue<bool>(prefix, "ShowSidePanel");
	}
	public static void SetNamedPage(bool isXR, string PageName, bool showSidePanelIfNotShown = true)
	{
		var prefix = isXR ? "VRUI" : "KBUI";
		if (showSidePanelIfNotShown && !ReactiveStruct.GetGlobalValue<bool>(prefix, "ShowSidePanel")) {
			ReactiveStruct.SetGlobalValue(prefix, "ShowSidePanel", true);
		}
		// Writes only when the page differs, so repeating a call leaves the global untouched.
		if (ReactiveStruct.GetGlobalValue<string>(prefix, "DetailPanelPage") != PageName) {
			ReactiveStruct.SetGlobalValue(prefix, "DetailPanelPage", PageName);
		}
	}
	public void OpenPageIfNecessary(bool showSidePanelIfNotShown = true)
	{
		// Only the owner's UI may switch pages, and open dropdowns are cleared first.
		if (!UserUIRoot.IsMine(transform)) return;

		VRUIDropdownManager.ClearAllStackKBDropDownInfo();

		SetNamedPage(UserUIRoot.IsXR(transform), this.PageName, showSidePanelIfNotShown);
	}
	public virtual void Disable() { }
	public virtual void Enable() { }
}

}
