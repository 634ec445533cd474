/*
 * Creates, tracks, lays out and destroys runtime editor windows built from window descriptors,
 * keyed by lower-cased type name. A window is an inactive clone of its descriptor's content
 * prefab. Its non-UI child transforms are detached into a shared components root and recorded, so
 * they can be switched on or destroyed along with the window. Descriptors for the Scene, Hierarchy
 * and ToolsPanel types come from serialized fields, while other types are looked up in a
 * dictionary that Start fills from the custom descriptor array. Layout building runs as a
 * coroutine on the editor resolved in Awake, so Awake must run before SetLayout or
 * SetLayoutAfterFrame is called.
 */
using Battlehub.RTCommon;
using Battlehub.RTEditor;
using Battlehub.UIControls.Dialogs;
using Battlehub.UIControls.DockPanels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.Simulation
{
    public class Sim_WindowManager : MonoBehaviour, IWindowManager
    {
        public bool showRightSide = false;
        public bool showMainUI = false;
        IRTE m_editor;

        /// <summary>
        /// True only while the layout callback in SetLayoutCoroutine runs; the finally block clears
        /// it even if the callback throws.
        /// </summary>
        bool m_isInLayout = false;

        [SerializeField]
        private Transform m_uiRoot;

        public Transform m_rightLayoutRoot;

        [SerializeField]
        private RectTransform m_toolsRoot;

        [SerializeField]
        private RectTransform m_messageRoot;

        [SerializeField]
        private Transform m_componentsRoot;

        [SerializeField]
        private WindowDescriptor m_sceneWindow;

        [SerializeField]
        private WindowDescriptor m_hierarchyWindow;

        [SerializeField]
        private WindowDescriptor m_toolsWindow;

        [SerializeField]
        private CustomWindowDescriptor[] m_customWindows;

        /// <summary>
        /// Maps a lower-cased type name to its live window roots. A type's set is removed once it
        /// becomes empty, so lookups then return null.
        /// </summary>
        public readonly Dictionary<string, HashSet<Transform>> m_windows = new Dictionary<string, HashSet<Transform>>();
        /// <summary>
        /// Maps a window root to the non-RectTransform children that CreateWindow moved under
        /// m_componentsRoot.
        /// </summary>
        public readonly Dictionary<Transform, List<Transform>> m_extraComponents = new Dictionary<Transform, List<Transform>>();
        /// <summary>
        /// Reverse map from window root to lower-cased type name, filled and cleared alongside
        /// m_windows.
        /// </summary>
        public readonly Dictionary<Transform, string> m_windowToType = new Dictionary<Transform, string>();

        /// <summary>
        /// Filled in Start, so a lookup made before Start only finds the three built-in types.
        /// </summary>
        private Dictionary<string, CustomWindowDescriptor> m_customWindowsDict = new Dictionary<string, CustomWindowDescriptor>();

        public Transform GetWindow(string windowType)
        {
            HashSet<Transform> windows;
            // Keys are lower-case, so the lookup ignores case. With several instances of a type,
            // HashSet order decides which one FirstOrDefault returns.
            if (m_windows.TryGetValue(windowType.ToLower(), out windows))
            {
                return windows.FirstOrDefault();
            }
            return null;
        }

        public Transform CreateWindow(string typeName, bool setParent = true, RegionSplitType location = RegionSplitType.None, float size = 0.3f, Transform parentOverride = null)
        {
            Dialog dialog;
            return CreateWindowInternal(typeName, out dialog, setParent, location, size, parentOverride);
        }

        private IEnumerator SetLayoutCoroutine(bool waitForEndOfFrame, Func<Sim_WindowManager, LayoutInfo> buildLayoutCallback, string activateWindowOfType = null)
        {
            // Unity runs a coroutine up to its first yield inside StartCoroutine, so when there is
            // no wait the whole layout is built before SetLayout returns.
            if (waitForEndOfFrame)
            {
                yield return new WaitForEndOfFrame();
            }

            try
            {
                m_isInLayout = true;
                // The LayoutInfo returned by the callback is discarded; only the callback's side
                // effects count.
                buildLayoutCallback(this);

                if (!string.IsNullOrEmpty(activateWindowOfType))
                {
                    ActivateWindow(activateWindowOfType);
                }
            }
            finally
            {
                m_isInLayout = false;
            }

            // Runs after the flag is cleared, so windows are resized against the finished layout.
            // If the callback throws, this step and the Layout event are skipped.
            RuntimeWindow[] windows = Windows;
            if (windows != null)
            {
                for (int i = 0; i < windows.Length; ++i)
                {
                    windows[i].EnableRaycasts();
                    windows[i].HandleResize();
                }
            }

            if (Layout != null)
            {
                Layout(this);
            }
        }

        public event Action<Transform> WindowCreated;

        public void SetLayoutAfterFrame(Func<Sim_WindowManager, LayoutInfo> buildLayoutCallback, string activateWindowOfType = null)
        {
            bool waitForEndOfFrame = true;
            // Runs on the editor's coroutine host, so the layout still finishes if this component
            // is disabled.
            m_editor.StartCoroutine(SetLayoutCoroutine(waitForEndOfFrame, buildLayoutCallback, activateWindowOfType));
        }

        public Transform UIRoot
        {
            get { return m_uiRoot; }
        }

        public Transform CreateWindow(string typeName, out WindowDescriptor desc, out GameObject template, out bool isDialog)
        {
            template = null;
            desc = GetWindowDescriptor(typeName, out isDialog);
            if (desc == null)
            {
                Debug.LogWarningFormat("{0} window was not found", typeName);
                return null;
            }

            // A MaxWindows of zero or less means no limit. For example, with MaxWindows 1 and
            // Created 1 the call returns null.
            if (desc.Created >= desc.MaxWindows && desc.MaxWindows > 0)
            {
                return null;
            }


            if (desc.ContentPrefab == null)
            {
                Debug.LogWarningFormat("{0} window has no content prefab", typeName);
                return null;
            }

            // The counter is raised before cloning. DestroyWindowInternal lowers it again only
            // when it finds a descriptor for the type.
            desc.Created++;

            if (desc.ContentPrefab != null)
            {
                // The prefab is made inactive before cloning so the clone starts inactive.
                // OpenContent later activates both the prefab and the clone.
                desc.ContentPrefab.SetActive(false);
                template = Instantiate(desc.ContentPrefab);
                template.name = typeName;

                // Takes a snapshot of the direct children first, because reparenting while
                // enumerating the transform would change the set being walked.
                Transform[] components = template.transform.OfType<Transform>().ToArray();
                for (int i = 0; i < components.Length; ++i)
                {
                    Transform component = components[i];
                    if (!(component is RectTransform))
                    {
                        component.gameObject.SetActive(false);
                        component.transform.SetParent(m_componentsRoot, false);
                    }
                }

                List<Transform> childComponents = new List<Transform>();
                // After the first loop, the only children whose parent is m_componentsRoot are the
                // non-UI ones that were moved. Those become the window's extra components.
                for (int i = 0; i < components.Length; ++i)
                {
                    if (components[i].parent == m_componentsRoot)
                    {
                        childComponents.Add(components[i]);
                    }
                }
                m_extraComponents.Add(template.transform, childComponents);
            }

            HashSet<Transform> windows;
            if (!m_windows.TryGetValue(typeName.ToLower(), out windows))
            {
                windows = new HashSet<Transform>();
                m_windows.Add(typeName.ToLower(), windows);
            }

            // Each clone is a new transform, so this Add cannot meet a duplicate key.
            m_windowToType.Add(template.transform, typeName.ToLower());
            windows.Add(template.transform);
            return template.transform;
        }

        public LayoutInfo CreateLayoutInfoWithToggle(Transform template, WindowDescriptor desc)
        {
            return CreateLayoutInfo(template, desc.TabPrefab, desc.Args, desc.Header, desc.Icon, ToolbarSection.Main, null, null);
        }

        public void DestroyWindow(Transform window)
        {
            DestroyWindowInternal(window);
        }

        private void Awake()
        {
            m_editor = IOC.Resolve<IRTE>();
        }

        public bool ActivateWindow(Transform obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The window itself is activated at once. Its detached extra components follow at the
            // end of the frame through the coroutine.
            obj.gameObject.SetActive(true);

            StartCoroutine(DelayedEnableRaycasts(obj));

            return true;
        }

        public void SetTools(Transform tools)
        {
            GetWindow(RuntimeWindowType.ToolsPanel.ToString().ToLower());
            // Clears whatever was under the tools root before placing the new tools panel there.
            SetNonUIObject(m_toolsRoot, tools);
        }

        public Transform CreateWindow(string typeName, out WindowDescriptor desc)
        {
            GameObject template;
            bool isDialog;
            return CreateWindow(typeName, out desc, out template, out isDialog);
        }

        void DestroyWindowInternal(Transform window)
        {
            // Searches every type set for the window. A transform that is not tracked gives a null
            // name and nothing happens.
            var typeName = m_windows.Where(kvp => kvp.Value.Contains(window)).Select(kvp => kvp.Key).FirstOrDefault();
            if (!string.IsNullOrEmpty(typeName))
            {
                HashSet<Transform> created = m_windows[typeName];
                created.Remove(window);
                m_windowToType.Remove(window);
                if (created.Count == 0)
                {
                    m_windows.Remove(typeName);
                }

                List<Transform> extras = new List<Transform>();
                // The window's entry stays in m_extraComponents; only the extra objects are
                // destroyed.
                if (m_extraComponents.TryGetValue(window, out extras))
                {
                    for (int i = 0; i < extras.Count; i++)
                    {
                        Destroy(extras[i].gameObject);
                    }
                }

                bool isDialog;
                WindowDescriptor desc = GetWindowDescriptor(typeName, out isDialog);
                if (desc != null)
                {
                    desc.Created--;
                    // The window's GameObject is destroyed only when its type still resolves to a
                    // descriptor.
                    Destroy(window.gameObject);
                }
            }
        }

        public event Action<Transform> WindowClosed;

        public event Action<IWindowManager> Layout;

        public LayoutInfo CreateLayoutInfo(Transform template, WindowDescriptor desc, ToolbarSection parentType = ToolbarSection.Main, Toggle parentToggle = null, Action closeAction = null)
        {
            return CreateLayoutInfo(template, desc.TabPrefab, desc.Args, desc.Header, desc.Icon, parentType, parentToggle, closeAction);
        }

        public bool ActivateWindow(string typeName)
        {
            Transform window = GetWindow(typeName);
            if (window == null)
            {
                return false;
            }
            return ActivateWindow(window);
        }

        public Transform CreateWindow(string typeName, out WindowDescriptor desc, out bool isDialog)
        {
            GameObject template;
            return CreateWindow(typeName, out desc, out template, out isDialog);
        }

        public LayoutInfo CreateLayoutInfo(Transform template, WindowDescriptor desc)
        {
            return CreateLayoutInfo(template, desc.TabPrefab, desc.Args, desc.Header, desc.Icon, ToolbarSection.Main, null, null);
        }

        public LayoutInfo CreateLayoutInfo(Transform template, GameObject tabPrefab, string args, string header, Sprite icon, ToolbarSection parentType = ToolbarSection.Main, Toggle parentToggle = null, Action closeAction = null)
        {
            Transform parent;
            // Picks the root the template is parented to. The Main case and any unlisted section
            // use m_uiRoot, and Massage uses m_messageRoot.
            switch (parentType)
            {
                case ToolbarSection.Main:
                    parent = m_uiRoot;
                    break;
                case ToolbarSection.Massage:
                    parent = m_messageRoot;
                    break;
                case ToolbarSection.Right:
                    parent = m_rightLayoutRoot;
                    break;
                default:
                    parent = m_uiRoot;
                    break;
            }
            // The template is reparented even when no tab can be made from tabPrefab.
            template.SetParent(parent, false);

            Sim_Tab tab = tabPrefab != null ? tabPrefab.GetComponent<Sim_Tab>() : null;
            if (tab != null)
            {
                // The template must contain a RuntimeWindow. The tab is cloned under it and moved
                // first so it sits before the window's other children.
                tab = Instantiate(tab, template.GetComponentInChildren<RuntimeWindow>().transform);
                tab.transform.SetAsFirstSibling();
            }
            else
            {
                return null;
            }

            // args must contain at least one underscore. The part before the first one is the
            // localization key and tab name, and the second part is hex-decoded into the icon
            // text.
            string[] parts = args.Split(new[] { "_" }, StringSplitOptions.None);
            tab.name = "Tab " + parts[0];
            tab.Text = LocalizationExtensions.Localize(parts[0], null);
            tab.IconText = HexCodec.HexToString(parts[1]);
            if (parentToggle != null)
            {
                tab.parentToggle = parentToggle;
            }
            if (closeAction != null)
            {
                // Wraps the parameterless action so it can handle the tab's Closed event, which
                // passes a sender.
                tab.Closed += sender => closeAction();
            }
            // The result is null on every path; callers get their effect through the reparented
            // template and the created tab.
            return null;
        }

        private RuntimeWindow[] Windows
        {
            get { return m_editor.Windows; }
        }

        public WindowDescriptor GetWindowDescriptor(string windowType, out bool isDialog)
        {
            WindowDescriptor desc = null;
            isDialog = false;
            // A null type returns null with isDialog false. isDialog can only become true for a
            // custom descriptor.
            if (windowType == null)
            {
                return null;
            }
            // Lower-casing here makes both the built-in name checks and the custom dictionary
            // lookup case-insensitive.
            windowType = windowType.ToLower();

            if (windowType == RuntimeWindowType.Scene.ToString().ToLower())
            {
                desc = m_sceneWindow;
            }
            else if (windowType == RuntimeWindowType.Hierarchy.ToString().ToLower())
            {
                desc = m_hierarchyWindow;
            }
            else if (windowType == RuntimeWindowType.ToolsPanel.ToString().ToLower())
            {
                desc = m_toolsWindow;
            }
            else
            {
                CustomWindowDescriptor customDesc;
                if (m_customWindowsDict.TryGetValue(windowType, out customDesc))
                {
                    desc = customDesc.Descriptor;
                    isDialog = customDesc.IsDialog;
                }
            }

            return desc;
        }

        public void SetLayout(Func<Sim_WindowManager, LayoutInfo> buildLayoutCallback, string activateWindowOfType = null)
        {
            bool waitForEndOfFrame = false;
            m_editor.StartCoroutine(SetLayoutCoroutine(waitForEndOfFrame, buildLayoutCallback, activateWindowOfType));
        }

        private Transform CreateWindowInternal(string typeName, out Dialog dialog, bool setParent = true, RegionSplitType location = RegionSplitType.None, float size = 0.3F, Transform parentOverride = null)
        {
            WindowDescriptor desc;
            GameObject template;
            bool isDialog;

            Transform window = CreateWindow(typeName, out desc, out template, out isDialog);
            // Uses Unity's implicit bool on the transform, so a null result returns early with
            // dialog set to null.
            if (!window)
            {
                dialog = null;
                return window;
            }

            if (isDialog && setParent)
            {
                dialog = null;
            }
            else
            {
                dialog = null;
                // Non-dialog windows, and dialogs created with setParent false, go under m_uiRoot
                // unless the caller passed parentOverride.
                if (parentOverride == null)
                {
                    window.SetParent(m_uiRoot, false);
                }
            }

            // OpenContent runs before WindowCreated, so subscribers receive a window that is
            // already active along with its extras.
            OpenContent(desc, template);

            if (WindowCreated != null)
            {
                WindowCreated(window);
            }
            return window;
        }

        public void DestroyWindowsOfType(string windowType)
        {
            HashSet<Transform> windows;
            if (!m_windows.TryGetValue(windowType.ToLower(), out windows))
            {
                return;
            }
            // Iterates a copy because DestroyWindow removes from this set and may remove the set
            // from m_windows.
            foreach (Transform window in windows.ToArray())
            {
                DestroyWindow(window);
            }
        }

        IEnumerator DelayedEnableRaycasts(Transform window)
        {
            // Waiting for the end of the frame lets the window's own activation finish before its
            // extras are switched on.
            yield return new WaitForEndOfFrame();

            List<Transform> extras = new List<Transform>();
            if (m_extraComponents.TryGetValue(window, out extras))
            {
                for (int i = 0; i < extras.Count; i++)
                {
                    extras[i].gameObject.SetActive(true);
                }
            }
        }

        public void SetDefaultLayout()
        {
            // Shows or hides the parent of the right-hand layout root according to showRightSide
            // before the layout is built.
            m_rightLayoutRoot.parent.gameObject.SetActive(showRightSide);

            Func<Sim_WindowManager, LayoutInfo> layout = (windowManager) =>
            {
                return LayoutExtensions.CreateDefaultLayout(windowManager);
            };
            // The Scene window is activated right after the default layout is built, inside the
            // same coroutine step.
            SetLayout(layout, RuntimeWindowType.Scene.ToString().ToLower());
        }

        private void Start()
        {
            for (int i = 0; i < m_customWindows.Length; i++)
            {
                CustomWindowDescriptor customDesc = m_customWindows[i];
                // Skips null entries, entries lacking a type name or descriptor, and repeats of a
                // lower-cased name, so the first entry for a name wins.
                if (customDesc != null && customDesc.TypeName != null && customDesc.Descriptor != null && !m_customWindowsDict.ContainsKey(customDesc.TypeName.ToLower()))
                {
                    m_customWindowsDict.Add(customDesc.TypeName.ToLower(), customDesc);
                }
            }

            // Custom descriptors are registered first so the default layout can create custom
            // window types.
            SetDefaultLayout();

            if (showMainUI)
            {
                WindowDescriptor desc;
                GameObject template;
                bool isDialog;
                // The tools panel is made with the plain CreateWindow overload, so it is not
                // parented to m_uiRoot and WindowCreated is not raised; SetTools places it
                // instead.
                Transform tools = CreateWindow(RuntimeWindowType.ToolsPanel.ToString().ToLower(), out desc, out template, out isDialog);
                if (tools != null)
                {
                    SetTools(tools);
                }
            }
        }

        private void OpenContent(WindowDescriptor desc, GameObject template)
        {
            List<Transform> extras;
            // Every template built by CreateWindow has an entry here, so extras is set when it
            // comes from that path.
            m_extraComponents.TryGetValue(template.transform, out extras);
            for (int i = 0; i < extras.Count; i++)
            {
                extras[i].gameObject.SetActive(true);
            }
            desc.ContentPrefab.SetActive(true);
            template.SetActive(true);
        }

        private void SetNonUIObject(Transform parent, Transform content)
        {
            if (parent != null)
            {
                // Unity's Destroy is deferred to the end of the frame, so the children are still
                // enumerable while this loop runs.
                foreach (Transform t in parent)
                {
                    Destroy(t.gameObject);
                }
            }

            if (content != null)
            {
                content.SetParent(parent, false);
                content.gameObject.SetActive(true);
                // The content must have a RuntimeWindow among its children. Its depth is set to
                // 1024.
                content.GetComponentInChildren<RuntimeWindow>().Depth = 1024;
            }
        }
    }
}
