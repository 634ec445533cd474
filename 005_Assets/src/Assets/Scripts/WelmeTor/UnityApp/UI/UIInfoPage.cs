/*
 * Fills an inspector side panel, for either the desktop or the XR interface, with content that
 * follows the user's current selection: a model element's properties, an issue's details, a piece
 * of user-made content such as a measurement, or the settings of the active tool. Start subscribes
 * to the user's selection streams and to the tool manager's tool stream. Each notification first
 * empties the panel with ClearMenu and then calls one Build method. That method writes a header
 * through the title context and fills the content area, using either the code-built UI context or
 * prefabs parented by hand. The header, the disposable section-cut sub-page, the options toggle
 * and the element highlighted for an issue are shared state that every rebuild replaces or clears.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WelmeTor.Common.Hub;
using WelmeTor.Format;
using WelmeTor.UnityApp.UI.Scenes.Viewer;
using WelmeTor.Viewer;
using static RenderTools;
using System.IO;
using Newtonsoft.Json;
using UnityEngine.Events;
using TMPro;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;
using WelmeTor.Format.Resources;
using static WelmeTorRenderControl;
using WelmeTor.UnityApp.UI;
using WelmeTor.UGC;
using UniRx;
using WelmeTor.Format.Util;

namespace WelmeTor.UnityApp.UI
{
    public class UIInfoPage : UINamedPageBase
    {
        /// <summary>
        /// Fixed en-US culture, so title casing does not change with the machine's locale. For
        /// example, "wall properties" becomes "Wall Properties", while .NET leaves words written
        /// entirely in capitals as they are.
        /// </summary>
        TextInfo textInfo = new CultureInfo("en-US", false).TextInfo; //Used for title case conversion

        /// <summary>
        /// Combined key-plus-value character count at or above which a property row uses the
        /// vertical prefab instead of the horizontal one; this one applies on the desktop page and
        /// the next on the XR page.
        /// </summary>
        [SerializeField] int _KBLengthLimit;
        [SerializeField] int _VRLengthLimit;
        [SerializeField] GameObject _verticalPrefab;
        [SerializeField] GameObject _horizontalPrefab;
        [SerializeField] GameObject _propertyTitle; //The title asociated with a set of property key value pairs
        [SerializeField] GameObject _divider; //The divider for seperating model and measurement info
        [SerializeField] GameObject _titleSpace; //Location for title area
        [SerializeField] GameObject _contentSpace; //Location for content area
        [SerializeField] GameObject _emptyPage; //Empty prefab to be disabled and enabled inside the scrollview to fill the page with info if empty
        [SerializeField] GameObject _statustypePrefab;
        /// <summary>
        /// Expanded or collapsed state of the action buttons. It is bound to the checkbox in the
        /// element and issue headers, and Start rebuilds the page whenever it changes.
        /// </summary>
        ReactiveProperty<bool> _showOptions = new ReactiveProperty<bool>(false);

        private bool _isXR;
        /// <summary>
        /// Settings-key namespace for this page, so desktop and XR keep separate tool options, for
        /// example "KBUI/MeasureLock" versus "VRUI/MeasureLock".
        /// </summary>
        private string prefix;

        private bool _isMine = false;
        private UserToolManager _toolManager;
        private User _user;
        /// <summary>
        /// Last element id delivered by the element-selection stream. The options handler in Start
        /// rebuilds this element when it is not -1, and otherwise rebuilds the selected issue.
        /// </summary>
        private int _currentElementId = -1;

        private UIFromCode.UIContext _ui, _uiTitle;
        private GameObject _titlePrefab, _titlePrefabWithToggle;

        /// <summary>
        /// Header object currently shown in the title area. UpdateTitle, ClearTitleObject and the
        /// element and issue builders destroy it before creating a replacement, so at most one
        /// header exists.
        /// </summary>
        private GameObject _TitleObject = null;
        /// <summary>
        /// Model element selected on behalf of the shown issue, so the next issue selection can
        /// deselect it; -1 means none.
        /// </summary>
        private int issueElementID = -1;

        /// <summary>
        /// Sub-page that must be disposed when the panel is cleared; only the section-cut page sets
        /// it.
        /// </summary>
        private System.IDisposable _currentPage;

        void Start()
        {
            // A desktop page that does not belong to the local user returns before any
            // subscription, so it stays inert. A remote XR page still follows element selection,
            // and only the owner's page also follows issue, content and tool changes.
            _isXR = UserUIRoot.IsXR(transform);
            _isMine = UserUIRoot.IsMine(transform);
            prefix = _isXR ? "VRUI/" : "KBUI/";

            if (!_isXR && !_isMine)
            {
                UnityEngine.Debug.Log("[VRC UI Page] Remote desktop page found");
                return;
            }

            _user = GetComponentInParent<User>();
            _toolManager = UserUIRoot.GetToolManager(transform);

            // The contexts are created lazily, so they exist before any subscription below can
            // build into them; only the content context is asked to ensure layout components.
            if (_ui == null)
            {
                _ui = new UIFromCode.UIContext(_contentSpace, makeSureHasLayouting: true);
            }

            if (_uiTitle == null)
            {
                _uiTitle = new UIFromCode.UIContext(_titleSpace, makeSureHasLayouting: false);
            }


            // Element selection only rebuilds the page while the Inspector tool is active.
            // DistinctUntilChanged stops repeated ids from rebuilding the same page.
            _user.RxSelectedElementId
                .DistinctUntilChanged()
                .Where(_ => _toolManager.CurrentTool == UserToolType.Inspector)
                .Subscribe(a =>
                {
                    _currentElementId = a;

                    //Clear menu after getting new event
                    ClearMenu();

                    // Desktop pages also open themselves on a new selection; the XR panel is left
                    // as it is.
                    BuildUIForBIMElement(a);

                    if (!_isXR)
                        OpenPageIfNecessary(true);

                }).AddTo(this);



            if (!_isMine) return;

            // Issue selection is only wired for the local user's page. Skip(1) drops the first
            // value delivered, so subscribing does not itself switch the tool or clear the page.
            _user.RxSelectedIssueId
                .DistinctUntilChanged()
                .Skip(1)
                .Subscribe(a =>
                {
                    // Selecting an issue forces the Inspector tool. If that assignment notifies
                    // the tool subscription below, the page it builds is discarded by the
                    // ClearMenu that follows.
                    _toolManager.CurrentTool = UserToolType.Inspector;
                    //Clear menu after getting new event
                    ClearMenu();

                    // The element highlighted for the previously shown issue is deselected before
                    // a new issue may highlight another one.
                    if (issueElementID != -1)
                        BIMManager.Instance.DeselectElement(issueElementID);

                    issueElementID = -1;


                    // A cleared selection (null) falls back to the Inspector prompt through
                    // BuildUIForBIMElement(-1), which shows the empty page when no property exists
                    // for -1.
                    if (a == null)
                    {
                        BuildUIForBIMElement(-1);
                        return;
                    }
                    else
                    {
                        // The issue list is read from the docs page matching this interface. If no
                        // entry's id matches, issue stays null and BuildUIForIssue leaves the
                        // already cleared page empty.
                        var issuelist = _isXR ? WelmeTor.UnityApp.UI.UIDocsPage.VRVersion.issueModelList : WelmeTor.UnityApp.UI.UIDocsPage.KBVersion.issueModelList;
                        HubIssue issue = null;
                        foreach (var m in issuelist)
                        {
                            if (m.AssignedIssue.ID == a)
                            {
                                issue = m.AssignedIssue;
                                break;
                            }
                        }

                        BuildUIForIssue(issue);
                    }

                    if (!_isXR)
                        OpenPageIfNecessary(true);

                }).AddTo(this);


            if (!_isMine) return;

            // Content selection only rebuilds while the Inspector tool is active. An empty guid is
            // handled inside BuildUIForUGC as "nothing selected".
            _user.RxSelectedUGCGuid
                .DistinctUntilChanged()
                .Where(_ => _toolManager.CurrentTool == UserToolType.Inspector)
                .Subscribe(a =>
                {
                    //Clear menu after getting new event
                    ClearMenu();

                    BuildUIForUGC(a);

                    if (!_isXR)
                        OpenPageIfNecessary(true);

                }).AddTo(this);

            // Every distinct tool change replaces the page with that tool's settings.
            _toolManager.RxCurrenToolType
                .DistinctUntilChanged()
                .Subscribe(a =>
                {
                    //Clear menu after getting new event
                    ClearMenu();

                    BuildUIForTool(a);

                    if (!_isXR)
                        OpenPageIfNecessary(true);
                }).AddTo(this);


            // Options start expanded on desktop and collapsed in XR.
            _showOptions.Value = !_isXR;

            // Toggling the header checkbox rebuilds the current element, or else the issue whose
            // id matches the selected issue id, so the action buttons appear or disappear.
            _ui.OnChanged(_showOptions, (bool x) =>
            {
                if (_currentElementId != -1)
                {
                    BuildUIForBIMElement(_currentElementId);
                }
                else
                {
                    var issuelist = _isXR ? WelmeTor.UnityApp.UI.UIDocsPage.VRVersion.issueModelList : WelmeTor.UnityApp.UI.UIDocsPage.KBVersion.issueModelList;
                    HubIssue issue = null;
                    foreach (var m in issuelist)
                    {
                        if (m.AssignedIssue.ID == _user.RxSelectedIssueId.Value)
                        {
                            issue = m.AssignedIssue;
                            break;
                        }
                    }

                    BuildUIForIssue(issue);
                }
            });
        }

        //To destroy curent gameobjects
        private void ClearMenu(bool showEmptyState = false)
        {
            // Clears everything a builder may have produced: running coroutines, the header, the
            // disposable sub-page and every child of the content area. Unity's Destroy takes
            // effect at the end of the frame, so the old children still exist while the new ones
            // are being added.
            StopAllCoroutines();
            ClearTitleObject();

            // Disposing the section-cut context ends its session subscriptions, so later session
            // changes no longer rebuild a page that is no longer shown.
            if (_currentPage != null)
            {
                _currentPage.Dispose();
                _currentPage = null;
            }

            foreach (Transform menuItem in _contentSpace.transform)
            {
                Destroy(menuItem.gameObject);
            }
        }

        /// <summary>
        /// Adds a section heading row at the end of the content area, title-cased like the property
        /// headings.
        /// </summary>
        private void CreateTitle(string title)
        {
            GameObject subCaptionItem = Instantiate(_propertyTitle);
            subCaptionItem.transform.SetParent(_contentSpace.transform, false);

            // SetParent with false keeps the prefab's local layout values rather than its world
            // position, so the layout group places the row.
            subCaptionItem.transform.GetComponentInChildren<Text>().text = textInfo.ToTitleCase(title);
        }

        /// <summary>
        /// Adds one key/value row from the given prefab, which must have children named "Key" and
        /// "Prop", each carrying a Text component.
        /// </summary>
        private void CreateProp(GameObject prefab, string key, string value)
        {

            GameObject newProp = Instantiate(prefab);
            newProp.transform.SetParent(_contentSpace.transform, false);

            Transform key_item = newProp.transform.Find("Key");
            Component prop_item = newProp.transform.Find("Prop");
            key_item.GetComponent<Text>().text = key;
            prop_item.GetComponent<Text>().text = value;

            //Force UI refresh so sizes get recalculated
            LayoutRebuilder.ForceRebuildLayoutImmediate(key_item.transform as RectTransform);
            // Rebuilding the text rects first, then the row, gives the row correct child sizes
            // when it is measured.
            LayoutRebuilder.ForceRebuildLayoutImmediate(prop_item.transform as RectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(newProp.transform as RectTransform);
        }

        /// <summary>
        /// Replaces the header with a plain title label, with no options checkbox. The subtitle
        /// goes into the prefab's "ElementIdLabel" child, so the title prefab must contain a child
        /// with that name.
        /// </summary>
        private void UpdateTitle(string title, string subtitle)
        {
            MakeSureResourcesAreLoaded();
            if (_TitleObject != null)
                Destroy(_TitleObject);

            _TitleObject = _uiTitle.TextLabel(title, _titlePrefab).gameObject;

            _TitleObject.transform.Find("ElementIdLabel").gameObject.GetComponent<Text>().text = subtitle;
        }

        private void ClearTitleObject()
        {
            if (_TitleObject != null)
            {
                Destroy(_TitleObject);
                _TitleObject = null;
            }

        }

        /// <summary>
        /// Loads both header prefabs from Resources once and caches them. Every header builder
        /// calls this first, because the fields start out null.
        /// </summary>
        private void MakeSureResourcesAreLoaded()
        {
            if (_titlePrefabWithToggle == null)
                _titlePrefabWithToggle = (GameObject)Resources.Load("UI Components/InfoTabTitleWithToggle");

            if (_titlePrefab == null)
                _titlePrefab = (GameObject)Resources.Load("UI Components/InfoTabTitle");
        }

        /// <summary>
        /// Builds the settings page for a tool. Settings are radio buttons and checkboxes bound to
        /// global keys, most of them under this page's prefix. The tool types without a case only
        /// hide the empty page.
        /// </summary>
        private void BuildUIForTool(UserToolType tool)
        {
            switch (tool)
            {
                case UserToolType.Inspector:
                    UpdateTitle("Tool".Localize() + ": " + "Inspect".Localize(), "Click on object to inspect".Localize());

                    // This checks the property object rather than its value. When the selected id
                    // matches no listed issue, BuildUIForIssue receives null and only the tool
                    // header remains.
                    if (_user.RxSelectedIssueId != null)
                    {
                        var issuelist = _isXR ? WelmeTor.UnityApp.UI.UIDocsPage.VRVersion.issueModelList : WelmeTor.UnityApp.UI.UIDocsPage.KBVersion.issueModelList;
                        HubIssue issue = null;
                        foreach (var m in issuelist)
                        {
                            if (m.AssignedIssue.ID == _user.RxSelectedIssueId.Value)
                            {
                                issue = m.AssignedIssue;
                                break;
                            }
                        }

                        BuildUIForIssue(issue);
                    }

                    break;

                case UserToolType.Teleport:
                    UpdateTitle("Tool".Localize() + ": " + "Teleport".Localize(), "Click to teleport around".Localize());
                    _ui.Space();
                    _ui.TextLabel("Teleport target".Localize() + ":");

                    // Recomputed every frame and narrowed by DistinctUntilChanged, so the Disable
                    // binding only changes when availability flips. Here the desktop camera target
                    // is greyed out.
                    ReactiveProperty<bool> NotAvailable = Observable.EveryUpdate()
                        .Select(_ =>
                            //desktop camera is not available when:
                            //user is in welcome room, or user don't use XR
                            !User.LocalInstance.RxXRUserPresence.Value
                            || User.LocalInstance.InWelcomeRoom
                            || _isXR
                            //or, desktop camera is currently being followed by XR
                            || DesktopCameraController.Instance.CurrentFollowTarget == User.LocalInstance.XRRig.Eye
                        )
                        .DistinctUntilChanged()
                        .ToReactiveProperty();
                    // Both teleport radio buttons write the same "KBUI/TeleportTarget" key on the
                    // desktop and XR pages alike, with the values "Desktop" and "XR".
                    _ui.RadioButton("Desktop Camera".Localize(), "KBUI/TeleportTarget", "Desktop")
                        .Bind("Disable", NotAvailable);

                    // While presenting on desktop, the XR target is available only if some session
                    // user has XR present and the local user is outside the welcome room.
                    // Otherwise the same rules as the desktop camera apply, except the follow
                    // check.
                    ReactiveProperty<bool> NotAvailableXR = Observable.EveryUpdate()
                        .Select(_ =>
                            //Xr user is not available when:
                            //user in present mode in desktop, and number of xr users is 0 or user is in welcome room
                            (User.LocalInstance.RxPresenting.Value && !_isXR)
                                ? SessionManager.Instance.UserList.Where(x => x.IsXRUserPresent()).Count() == 0
                                  || User.LocalInstance.InWelcomeRoom
                                //otherwise, user is in welcome room, or user don't use XR
                                : !User.LocalInstance.RxXRUserPresence.Value
                                  || User.LocalInstance.InWelcomeRoom
                                  || _isXR
                        )
                        .DistinctUntilChanged()
                        .ToReactiveProperty();
                    _ui.RadioButton("XR User".Localize(), "KBUI/TeleportTarget", "XR")
                        .Bind("Disable", NotAvailableXR);

                    break;

                case UserToolType.AxisMeasurement:
                    UpdateTitle("Tool".Localize() + ": " + "Measure (Auto)".Localize(), "Click to place measurement".Localize());
                    _ui.Space();
                    _ui.TextLabel("Direction from".Localize() + ":");
                    // Two radio buttons sharing one key form a group; here the key holds a bool,
                    // where true means measuring from the axis.
                    _ui.RadioButton("Surface".Localize(), prefix + "MeasureUseAxis", false);
                    _ui.RadioButton("Axis".Localize(), prefix + "MeasureUseAxis", true);

                    _ui.Space(24);
                    GenerateUIProjectAxisSetting();

                    break;

                case UserToolType.TwoPointsMeasurement:
                    UpdateTitle("Tool".Localize() + ": " + "Measure (2 points)".Localize(), "Click to place measurement".Localize());
                    _ui.Space();
                    _ui.TextLabel("Lock".Localize() + ":");
                    // The lock value is a string, where "" means no lock, so the Lock group stores
                    // one of "", "Ortho", "X", "Y", "Z" or "Horizontal".
                    _ui.RadioButton("No Lock".Localize(), prefix + "MeasureLock", "");
                    _ui.RadioButton("Any Axis".Localize(), prefix + "MeasureLock", "Ortho");
                    _ui.RadioButton("X", prefix + "MeasureLock", "X");
                    _ui.RadioButton("Y", prefix + "MeasureLock", "Y");
                    _ui.RadioButton("Z", prefix + "MeasureLock", "Z");
                    _ui.RadioButton("Horizontal", prefix + "MeasureLock", "Horizontal");
                    _ui.Space(24);
                    GenerateUIProjectAxisSetting();
                    _ui.Space(24);
                    _ui.Checkbox("Snap to other measurements".Localize(), prefix + "SnapToRulers");
                    _ui.Checkbox("Snap to model edges".Localize(), prefix + "SnapToEdges");
                    _ui.Checkbox("Snap to model corners".Localize(), prefix + "SnapToCorners");
                    break;


                case UserToolType.Comment:
                    UpdateTitle("Tool".Localize() + ": " + "Comment".Localize(), "Click to place comment".Localize());
                    _ui.Space();
                    // The panorama checkbox is registered with the desktop document editor when
                    // that editor's object is present, and otherwise added to the dropdown
                    // manager's desktop layer.
                    var panoToggle = _ui.Checkbox("Panorama".Localize(), prefix + "PanoramaScreenshot");
                    if (!_isXR)
                    {
                        if (UIHubDocumentEditor.KBVersion.gameObject != null)
                            UIHubDocumentEditor.KBVersion.RegisterObjects = new GameObject[] { panoToggle.gameObject };
                        else
                            VRUIDropdownManager.AddKBLayerObj(panoToggle.gameObject);
                        //VRUI dropdown manager is less efficient than UIHubDocumentEditor, better to create new UIHubDocumentEditor returning
                    }
                    break;

                case UserToolType.FreeHandAnnotation:
                    UpdateTitle("Tool".Localize() + ": " + "Draw annotation".Localize(), "Freehand Draw Annotation".Localize());
                    _ui.Space();
                    _ui.Checkbox("Draw on Surface".Localize(), prefix + "DrawProjected");

                    break;

                case UserToolType.ScreenShot:
                    UpdateTitle("Tool".Localize() + ": " + "Take screenshot".Localize(), "Click to take screenshot".Localize());
                    _ui.Space();
                    _ui.Checkbox("Panorama".Localize(), prefix + "PanoramaScreenshot");
                    break;
                case UserToolType.SunPlacement:
                    UpdateTitle("Tool".Localize() + ": " + "Adjust sunlight".Localize(), "Click and drag to adjust sunlight".Localize());
                    break;

                case UserToolType.CreateAndPlace:
                    BuildCreateAndPlaceUI();
                    break;

                case UserToolType.SectionCut:
                    // Section cut builds into its own context, which is stored in _currentPage so
                    // ClearMenu can dispose it and its session subscriptions.
                    UIFromCode.UIContext dynamicUI = new UIFromCode.UIContext(_contentSpace, makeSureHasLayouting: true);
                    BuildSectionCutUI(dynamicUI);
                    _currentPage = dynamicUI;
                    break;
            }

            // Every tool page hides the empty-state placeholder, including tools that add nothing
            // beyond the header.
            _emptyPage.SetActive(false);
        }

        /// <summary>
        /// Project North versus True North is a single global setting shared by both measure tools
        /// and both interfaces, which is why it has no prefix.
        /// </summary>
        private void GenerateUIProjectAxisSetting()
        {
            _ui.TextLabel("Project Axis Setting".Localize() + ":");
            _ui.RadioButton("Project North".Localize(), "Settings/AxisSetting", "ProjectNorth");
            _ui.RadioButton("True North".Localize(), "Settings/AxisSetting", "TrueNorth");
        }

        private void BuildCreateAndPlaceUI()
        {
            UpdateTitle("Tool".Localize() + ": " + "Create and place".Localize(), "Select what to create".Localize());
            _ui.Space();
            // Each active child of the library object is a folder; its name becomes a heading
            // above a three-column grid of its items.
            foreach (Transform folder in CreateAndPlaceLibrary.Instance.transform)
            {
                if (folder.gameObject.activeInHierarchy)
                {
                    _ui.TextLabel(folder.gameObject.name);

                    _ui.ColumnLayoutBegin(3);
                    foreach (Transform item in folder.transform)
                    {
                        // Items in the folder named "Custom" are listed even while inactive, while
                        // items in other folders must be active in the hierarchy.
                        if (item.gameObject.activeInHierarchy || folder.name == "Custom")
                        {
                            // The selection value is "folder/item", for example "Custom/Chair",
                            // and it is stored under this page's CreateAndPlaceSelection key.
                            _ui.RadioButtonAsButton(item.name, prefix + "CreateAndPlaceSelection", folder.name + "/" + item.name);
                        }
                    }
                    _ui.ColumnLayoutEnd();
                    _ui.Space(20);
                }
            }
            // The empty label's text is bound to the global "UI/ScaffoldingText" value, so it
            // updates without a rebuild.
            _ui.TextLabel().Bind("Text", "UI/ScaffoldingText");
        }

        /// <summary>
        /// Reports which cut planes are active and how many. In box mode the six session flags are
        /// read directly. In single-plane mode the rounded SectionBoxFirstPlane float is read as
        /// SectionBoxPlane bit flags.
        /// </summary>
        private void getSectionBoxState(out int nonTopBottomPlaneCount, out int planeCount, out bool SectionBoxFront, out bool SectionBoxBack, out bool SectionBoxLeft, out bool SectionBoxRight, out bool SectionBoxTop, out bool SectionBoxBottom)
        {
            if (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxEnabled"))
            {
                SectionBoxFront = ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxFront");
                SectionBoxBack = ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxBack");
                SectionBoxLeft = ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxLeft");
                SectionBoxRight = ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxRight");
                SectionBoxTop = ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxTop");
                SectionBoxBottom = ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxBottom");
            }
            else
            {
                // In single-plane mode the float is rounded to an int and tested bit by bit. A
                // stored value whose bits are Front and Top yields Front and Top true, a side
                // count of 1 and a plane count of 2; a value of 0 yields no planes.
                SectionBoxPlane sectionBoxSettings = (SectionBoxPlane)(Mathf.RoundToInt(ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxFirstPlane")));
                SectionBoxFront = (sectionBoxSettings & SectionBoxPlane.Front) != 0;
                SectionBoxBack = (sectionBoxSettings & SectionBoxPlane.Back) != 0;
                SectionBoxLeft = (sectionBoxSettings & SectionBoxPlane.Left) != 0;
                SectionBoxRight = (sectionBoxSettings & SectionBoxPlane.Right) != 0;
                SectionBoxTop = (sectionBoxSettings & SectionBoxPlane.Top) != 0;
                SectionBoxBottom = (sectionBoxSettings & SectionBoxPlane.Bottom) != 0;
            }
            // Front, Back, Left and Right count as side planes; Top and Bottom are added only to
            // the total.
            nonTopBottomPlaneCount = (SectionBoxFront ? 1 : 0) + (SectionBoxBack ? 1 : 0)
                                            + (SectionBoxLeft ? 1 : 0) + (SectionBoxRight ? 1 : 0);
            planeCount = nonTopBottomPlaneCount + (SectionBoxTop ? 1 : 0) + (SectionBoxBottom ? 1 : 0);
        }

        private void BuildSectionCutUI(UIFromCode.UIContext ui)
        {
            // The subscription context is tied to the page object's lifetime. Whenever any key in
            // SectionBoxTogglePlanesParams changes, the dynamic part is rebuilt from scratch
            // inside a sub-context.
            ReactiveDict.SubscriptionContext updateContext = ReactiveStruct.GetGlobalDict("Session").createSubscriptionContext().AddTo(((UIFromCode.IUIView)ui).gameObject);
            UIFromCode.UIContext dynamicUI = ui.CreateSubContextSkipContainer();
            updateContext.SubscribeMultiple(SectionCut.SectionBoxTogglePlanesParams, () => { BuildSectionCutUIDynamic(dynamicUI); }, doInitiation: true);
        }

        private void BuildSectionCutUIDynamic(UIFromCode.UIContext ui)
        {

            GameObject sliderType = null;
            if (GlobalData.Settings.caveSettings.IsActive)
            {
                sliderType = UIFromCode.UIContext.GetPrefabByName("SliderWide", false);
            }
            // The state is read before clearing, and the page's shape depends on it: with no
            // planes only the placement prompt is shown.
            getSectionBoxState(out int nonTopBottomPlaneCount, out int planeCount, out bool SectionBoxFront, out bool SectionBoxBack, out bool SectionBoxLeft, out bool SectionBoxRight, out bool SectionBoxTop, out bool SectionBoxBottom);
            // The sub-context is cleared on each rebuild, so repeated session changes never stack
            // duplicate controls.
            ui.Clear();
            if (planeCount == 0)
            {
                UpdateTitle("Tool".Localize() + ": " + "Section Cut".Localize(), "Click to place Section Cut".Localize());
                return;
            }
            UpdateTitle("Tool".Localize() + ": " + "Section Cut".Localize(), "Click and drag to adjust Section Cut".Localize());
            ui.Space();
            // Clearing resets rotation, first-plane bits, box mode, position and the cut string in
            // the session. Because these are subscribed keys, the page then rebuilds into the
            // empty prompt.
            ui.Button("Clear Section Cut".Localize(), () =>
            {

                ReactiveStruct.SetGlobalValue("Session", "SectionBoxRotationX", 0f);
                ReactiveStruct.SetGlobalValue("Session", "SectionBoxRotationZ", 0f);
                ReactiveStruct.SetGlobalValue("Session", "SectionBoxFirstPlane", 0f);
                ReactiveStruct.SetGlobalValue("Session", "SectionBoxEnabled", false);
                ReactiveStruct.SetGlobalValue("Session", "SectionBoxRotation", 0f);
                ReactiveStruct.SetGlobalValue("Session", "SectionBoxRotationX", 0f);
                ReactiveStruct.SetGlobalValue("Session", "SectionBoxRotationZ", 0f);
                ReactiveStruct.SetGlobalValue("Session", "SectionBoxPos", Vector3ToString(new Vector3(0, 0, 0)));
                ReactiveStruct.SetGlobalValue("Session", "SectionCut", "");
            });

            ui.Space(24);
            ui.Checkbox("Highlight Section Cut".Localize(), "Session/SectionBoxHighlight");
            // Highlight Insides is disabled while the session rendering mode, truncated to an int,
            // equals 1.
            ReactiveProperty<bool> renderingIsRegular = ui.Transform(ui.GlobalProperty<float>("Session", "RenderingMode"), (float renderMode) => (int)renderMode == 1);
            ui.Checkbox("Highlight Insides".Localize(), "Session/SectionBoxHighlightInsides")
                .Bind("Disable", renderingIsRegular);
            if (planeCount > 0)
            {
                ui.Space(24);
                ui.RadioButton("Single Plane".Localize(), "Session/SectionBoxEnabled", false);
                ui.RadioButton("Section Box".Localize(), "Session/SectionBoxEnabled", true);
                ui.Space(24);
            }

            // Box mode offers depth, width, height, two rotations and six plane checkboxes in two
            // columns; single-plane mode only offers the two rotations.
            if (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxEnabled"))
            {
                // Box dimensions use a 1 to 5 range. The slider prefab is the wide one when cave
                // settings are active, and otherwise null.
                ui.Slider("Box Depth".Localize(), "Session/SectionBoxDepth", new UIFromCode.Range(1f, 5f, 100), sliderType);
                ui.Slider("Box Width".Localize(), "Session/SectionBoxWidth", new UIFromCode.Range(1f, 5f, 100), sliderType);
                ui.Slider("Box Height".Localize(), "Session/SectionBoxHeight", new UIFromCode.Range(1f, 5f, 100), sliderType);
                ui.Space(24);
                ui.Slider("Section box rotation".Localize(), "Session/SectionBoxRotation", new UIFromCode.Range(0f, 360f), sliderType);
                ui.Slider("Section box Rotation Vertical".Localize(), "Session/SectionBoxRotationX", new UIFromCode.Range(0f, 360f), sliderType);
                ui.Space(24);
                ui.TextLabel($"{"Cut Planes".Localize()}:");
                ui.ColumnLayoutBegin(2);
                ui.Checkbox("Front".Localize(), "Session/SectionBoxFront");
                ui.Checkbox("Back".Localize(), "Session/SectionBoxBack");
                ui.Checkbox("Top".Localize(), "Session/SectionBoxTop");
                ui.Checkbox("Bottom".Localize(), "Session/SectionBoxBottom");
                ui.Checkbox("Left".Localize(), "Session/SectionBoxLeft");
                ui.Checkbox("Right".Localize(), "Session/SectionBoxRight");
                ui.ColumnLayoutEnd();
            }
            else
            {
                ui.Slider("Section Cut Rotation".Localize(), "Session/SectionBoxRotation", new UIFromCode.Range(0f, 360f), sliderType);
                ui.Slider("Section Cut Rotation Vertical".Localize(), "Session/SectionBoxRotationX", new UIFromCode.Range(0f, 360f), sliderType);
                ui.Space(24);
            }
            // Cut Project exports the current planes and runs the external section tool.
            ui.Button("Cut Project".Localize(), CutProject);
        }

        private void CutProject()
        {
            // Each plane is turned into a position and a direction. With Unity's Plane convention
            // dot(n, p) + d = 0, the point nearest the origin is n * -d.
            string data = JsonConvert.SerializeObject(RaycastWrapper.SectionCutPlanes.Select((x) =>
            {
                var normal = x.normal;
                // For a normal of (0, 1, 0) and a distance of -2, the point is (0, 2, 0). Adding
                // SceneOffSet then turns it into model coordinates, just as relocated objects add
                // it back.
                var point = x.normal * -x.distance + BIMManager.SceneOffSet;
                return new ClippingPlane
                {
                    planePos = point,
                    planeDir = normal
                };
            }).ToList());
            UnityEngine.Debug.Log(data);

            // The output goes next to the loaded project folder: into the input folder's parent,
            // under a new name made from a short hash of a fresh GUID, so each cut writes to its
            // own path.
            string inputPath = GlobalData.Options.FolderName;
            var inputDir = new DirectoryInfo(inputPath);
            var outputDir = inputDir.Parent;

            // The command-line tool is expected in a "pipeline" folder two directories above
            // Application.dataPath.
            string cliExecPath = Path.Combine(new DirectoryInfo(Application.dataPath).Parent.Parent.FullName, "pipeline", "WelmeTor.Format.Cli.exe");

            using (var process = new Process())
            {
                var si = new ProcessStartInfo();
                si.WindowStyle = ProcessWindowStyle.Minimized;

                si.FileName = System.IO.Path.Combine(cliExecPath);
                // The arguments are the "section" verb, the input folder, the plane JSON and "-o"
                // with the output folder. Each is quoted by QuoteArgument, because the JSON
                // contains quotes and spaces.
                si.Arguments = $"section {QuoteArgument(inputPath)} {QuoteArgument(data)} -o {QuoteArgument(Path.Combine(outputDir.FullName, Sha1Short.Encode(System.Guid.NewGuid().ToString())))}";
                process.StartInfo = si;
                process.Start();
                // WaitForExit blocks the calling thread until the tool ends, so "Cut finished" is
                // logged only after the process has exited.
                process.WaitForExit();

                UnityEngine.Debug.Log("Cut finished");
            }
        }

        //Quotes a single command line argument so that quotes and backslashes inside it survive
        private static string QuoteArgument(string value)
        {
            // This follows the Windows argument parsing rules. Backslashes just before a quote are
            // doubled and the quote is escaped, so a\"b becomes a\\\"b; a null value becomes an
            // empty argument.
            string escaped = Regex.Replace(value ?? "", @"(\\*)""", "$1$1\\\"");
            // Trailing backslashes are doubled because the closing quote follows them, so the
            // value dir\ becomes "dir\\" once wrapped.
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        //Picks an object out and makes the UI for it
        private void BuildUIForBIMElement(int ElementId)
        {
            WelmeTor.Format.Resources.Property property;

            // An element without properties only gets the Inspector prompt when the id is -1; for
            // any other id the method returns without touching the page.
            if (!BIMManager.Instance.TryGetProperty(ElementId, out property))
            {
                if (ElementId == -1)
                {
                    UpdateTitle("Tool".Localize() + ": " + "Inspect".Localize(), "Click on object to inspect".Localize());
                    _emptyPage.SetActive(true);
                }

                return;
            }

            UnityEngine.Debug.Log($"[UI Info page] Building ui for bim element {ElementId}");

            //Clear menu
            ClearMenu();

            // The header prefabs are loaded here because the header built below needs the toggle
            // variant.
            MakeSureResourcesAreLoaded();

            _emptyPage.SetActive(false);


            // The header shows the property name in title case, with a subtitle giving its
            // resource id.
            string title = textInfo.ToTitleCase($"{property.Name}");
            string subtitle = $"{"ElementID".Localize()}: {property.ResourceId}";

            ClearTitleObject();
            // The header checkbox is bound to _showOptions, so clicking it runs the rebuild
            // handler registered in Start.
            _TitleObject = _uiTitle.Checkbox(title, _showOptions, _titlePrefabWithToggle).gameObject;

            _TitleObject.transform.Find("ElementIdLabel").gameObject.GetComponent<Text>().text = subtitle;

            // The action buttons exist only while options are expanded; the property list below is
            // always built.
            if (_showOptions.Value)
            {
                _ui.Space();

                // Hide Object records the new hidden set in the session, clears the user's
                // selection, refreshes rendering and the minimap, and then rebuilds with -1.
                _ui.Button("Hide Object".Localize(), () =>
                {
                    BIMManager.Instance.TryHideElement(ElementId);
                    SessionManager.Instance.UpdateSessionProperty(SessionManager.KEY_HIDDEN_ELEMENTS,
                                                                            BIMManager.Instance.HiddenBIMElements);
                    _user.SelectElement(-1);
                    ReactToGlobalValues.InvalidateRenderingAndMinimap();
                    BuildUIForBIMElement(-1);
                });
                // Show all hidden objects un-hides everything, syncs the session, and rebuilds
                // this element's page so it stays open.
                _ui.Button("Show all hidden objects".Localize(), () =>
                {
                    BIMManager.Instance.UnHideAll();
                    SessionManager.Instance.UpdateSessionProperty(SessionManager.KEY_HIDDEN_ELEMENTS,
                                                                            BIMManager.Instance.HiddenBIMElements);
                    ReactToGlobalValues.InvalidateRenderingAndMinimap();
                    BuildUIForBIMElement(ElementId);
                });
                // The layer buttons are only offered when not running standalone.
                if (!GlobalData.Options.IsStandalone)
                {
                    // The button label and action both take the current visibility from the first
                    // layer only. If layer A is visible and B is hidden, the button reads "Hide"
                    // and sets both to hidden.
                    BIMManager.Instance.TryGetLayerNamesFromGroupId(ElementId, out string[] _curSelectionLayers);
                    if (_curSelectionLayers.Length > 0)
                    {
                        var isVisible = BIMManager.Instance.GetLayerVisibility(_curSelectionLayers[0]);
                        var prefix = isVisible ? "Hide".Localize() : "Show".Localize();
                        var suffixes = _curSelectionLayers.Select(a => BIMManager.Instance.GetDisplayNameForLayer(a)).ToArray();
                        // One layer gives the prefix plus its display name; several give the
                        // prefix plus the names joined with ", ".
                        var visibilityToggleButtonText = (_curSelectionLayers.Length == 1)
                                                            ? prefix + suffixes[0]
                                                            : prefix + string.Join(", ", suffixes);

                        _ui.Button(visibilityToggleButtonText, () =>
                        {
                            // Only the toggled layers are sent as the session layer setup, each
                            // set to the opposite of the first layer's visibility.
                            var newSetup = new Dictionary<string, bool>();
                            foreach (var layer in _curSelectionLayers)
                            {
                                newSetup[layer] = !isVisible;
                                BIMManager.Instance.TrySetLayerState(layer, !isVisible);
                            }
                            SessionManager.Instance.UpdateSessionProperty(SessionManager.KEY_LAYER_SETUP, newSetup);
                            ReactToGlobalValues.InvalidateRenderingAndMinimap();
                            BuildUIForBIMElement(ElementId);

                        });
                    }

                    // Show All Layers sends copies of the project and layer state dictionaries to
                    // the session, rather than the manager's own instances.
                    _ui.Button("Show All Layers".Localize(), () =>
                    {
                        BIMManager.Instance.SetAllVis(true);
                        SessionManager.Instance.UpdateSessionProperty(SessionManager.KEY_PROJ_SETUP,
                                                                    new Dictionary<string, bool>(BIMManager.Instance.ProjectStates));
                        SessionManager.Instance.UpdateSessionProperty(SessionManager.KEY_LAYER_SETUP,
                                                                    new Dictionary<string, bool>(BIMManager.Instance.LayerStates));
                        ReactToGlobalValues.InvalidateRenderingAndMinimap();
                        BuildUIForBIMElement(ElementId);
                    });
                }



                // Measure Bounding Box asks the local user to build a measuring box for the
                // element, with the XR flag taken from this page, and then disables ruler
                // selection.
                _ui.Button("Measure Bounding Box".Localize(), () =>
                {
                    User.LocalInstance.GenerateMeasuringBox(ElementId, UserUIRoot.IsXR(transform));
                    RulerSelection.Instance.DisableRuler();
                });

                // A vertical normalized position of 1 scrolls the list to the top.
                if (GetComponentInChildren<ScrollRect>())
                    GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1;
            }


            _ui.Space(15);

            // Parameters are grouped: each outer key becomes a heading, and its inner key/value
            // pairs become rows.
            foreach (string propertyName in property.Parameters.Values.Keys)
            {
                GameObject subCaptionItem = Instantiate(_propertyTitle);
                subCaptionItem.transform.SetParent(_contentSpace.transform, false);
                subCaptionItem.transform.GetComponentInChildren<Text>().text = textInfo.ToTitleCase(propertyName);

                var data = property.Parameters.Values[propertyName];
                foreach (string key in data.Keys)
                {
                    string value = data[key];

                    // Null or empty values produce no row, but the group heading is still added
                    // even when every value is skipped.
                    if (value == null || value == "") continue;

                    GameObject newProp;

                    // Long pairs stack vertically. With a limit of 30, a 4-character key with a
                    // 26-character value gives 30 and takes the vertical prefab, while a
                    // 25-character value takes the horizontal one.
                    if (key.Length + value?.Length >= (_isXR ? _VRLengthLimit : _KBLengthLimit))
                    {
                        newProp = Instantiate(_verticalPrefab);
                    }
                    else
                    {
                        newProp = Instantiate(_horizontalPrefab);
                    }

                    newProp.transform.SetParent(_contentSpace.transform, false);

                    Transform key_item = newProp.transform.Find("Key");
                    Component prop_item = newProp.transform.Find("Prop");
                    key_item.GetComponent<Text>().text = key;
                    prop_item.GetComponent<Text>().text = value;

                    //Force UI refresh so sizes get recalculated
                    LayoutRebuilder.ForceRebuildLayoutImmediate(key_item.transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(prop_item.transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(newProp.transform as RectTransform);

                    // The heading is rebuilt after each row, so its size is fresh once its group
                    // is complete.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(subCaptionItem.transform as RectTransform);
                }

                _ui.Space(10);
            }


            //Force UI refresh so sizes get recalculated
            LayoutRebuilder.ForceRebuildLayoutImmediate(_contentSpace.transform as RectTransform);
        }

        //Picks an issue out and makes the UI for it
        private void BuildUIForIssue(HubIssue issue)
        {
            //If issue null, keep menu as is
            if (issue == null) return;

            // Building always starts from an empty menu, because button handlers elsewhere can
            // trigger this method without clearing first.
            UnityEngine.Debug.Log($"[UI Info page] Building ui issue {issue.Title}");

            //Clear menu
            ClearMenu();

            MakeSureResourcesAreLoaded();

            _emptyPage.SetActive(false);

            // Only the first highlighted element is considered. Its IFC guid is tried first, then
            // its ID parsed as an int; if both fail, nothing is selected.
            if (issue.UGC != null && issue.UGC.HighlightedElements != null && issue.UGC.HighlightedElements.Count > 0)
            {
                var hle = issue.UGC.HighlightedElements[0];
                if (BIMManager.Instance.TryGetElementIDFromIFCGuid(hle.IfcGuid, out int _eleId) ||
                    int.TryParse(hle.ID, out _eleId))
                {
                    // The element is remembered so the issue subscription can deselect it when
                    // another issue is chosen.
                    issueElementID = _eleId;
                    BIMManager.Instance.SelectElement(_eleId);
                }
            }
            // The header title is the issue's index, not its title text.
            string title = textInfo.ToTitleCase($"{issue.Index}");
            string subtitle = "Issue information".Localize();

            ClearTitleObject();
            // Like the element header, this checkbox drives _showOptions, so collapsing it
            // rebuilds this issue without the buttons.
            _TitleObject = _uiTitle.Checkbox(title, _showOptions, _titlePrefabWithToggle).gameObject;
            _TitleObject.transform.Find("ElementIdLabel").gameObject.GetComponent<Text>().text = subtitle;

            if (_showOptions.Value)
            {
                _ui.Space();

                _ui.Button("Go to view".Localize(), () =>
                {
                    _user.ChangeViewState(false);

                    if (_isXR)
                    {
                        _user.TeleportToIssueXR(issue);
                    }
                    else
                    {
                        _user.TeleportToIssueKB(issue);
                    }
                });
                //Edit button
                bool hasPermissionToEdit = true;
                // For backends other than WelmeTor and Public, edit permission comes from the
                // local user's project entry, matched by email. If the user is not found, First
                // throws, the error is logged, and permission stays true.
                if (HubGlobal.BackendID != HubGlobal.BackendType.WelmeTor && HubGlobal.BackendID != HubGlobal.BackendType.Public)
                {
                    ProjectUser LocalProjUser = null;
                    try
                    {
                        LocalProjUser = HubColorManager.USERList.First((a) => { return a.Email == HttpClientHub.Instance.UserEmail; });
                    }
                    catch (System.Exception e)
                    {
                        UnityEngine.Debug.LogError($"[UIIssueItems] Internal SetUp var LocalProjUser exeption{e.Message}");
                    }
                    if (LocalProjUser != null) hasPermissionToEdit = LocalProjUser.Permissions.Update;

                }
                // Edit Issue is not shown when running standalone or on the Fulcrum backend.
                if (!GlobalData.Options.IsStandalone && hasPermissionToEdit && HubGlobal.BackendID != HubGlobal.BackendType.Fulcrum)
                {
                    _ui.Button("Edit Issue".Localize(), () =>
                    {

                        //switch user current tool to SendComment
                        _toolManager.CurrentTool = UserToolType.Comment;

                        //Setup for issue editing
                        var editor = _isXR ? UIHubDocumentEditor.VRVersion : UIHubDocumentEditor.KBVersion;
                        // The comment manager and the document editor both enter edit mode for
                        // this issue, after the tool has switched to Comment.
                        var commentManager = _isXR ? CommentManager.VRVersion : CommentManager.KBVersion;
                        commentManager.SetUpForEditing();
                        editor.SetUpForEditing(issue);

                        // In XR the side panel is hidden so the editor can be used.
                        if (_isXR)
                            ReactiveStruct.SetGlobalValue("VRUI", "ShowSidePanel", false);
                    });
                }

                //Delete button
                hasPermissionToEdit = true;
                if (HubGlobal.BackendID != HubGlobal.BackendType.WelmeTor && HubGlobal.BackendID != HubGlobal.BackendType.Public)
                {
                    ProjectUser LocalProjUser = null;
                    try
                    {
                        LocalProjUser = HubColorManager.USERList.First((a) => { return a.Email == HttpClientHub.Instance.UserEmail; });
                    }
                    catch (System.Exception e)
                    {
                        UnityEngine.Debug.LogError($"[UIIssueItems] Internal SetUp var LocalProjUser exeption{e.Message}");
                    }
                    if (LocalProjUser != null) hasPermissionToEdit = LocalProjUser.Permissions.Delete;
                }
                // Delete Issue uses the separate Delete permission, found the same way and with
                // the same fallback to true.
                if (!GlobalData.Options.IsStandalone && hasPermissionToEdit && HubGlobal.BackendID != HubGlobal.BackendType.Fulcrum)
                {
                    _ui.Button("Delete Issue".Localize(), () =>
                    {


                        // remove it from local copy
                        if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
                        {
                            // With no backend selected, the issue is removed like any other
                            // content; otherwise the issue-specific removal is used.
                            UGCManager.Instance.Remove(issue.ID);
                        }
                        else
                        {
                            UGCManager.Instance.RemoveIssue(issue.ID);
                        }
                        // Clearing the selected id makes the issue subscription run its null
                        // branch, which returns the page to the Inspector prompt, and the pin
                        // highlight is cleared.
                        _user.RxSelectedIssueId.Value = null;
                        UIIssuePin.HighlightPin(null);
                    });
                }
            }

            _ui.Space(15);

            // The status and type chips share one prefab, and both the image and its text take the
            // colour the colour manager maps to the value.
            var tmp = _ui.TextLabel(HubColorManager.GetStringStatus(issue.Status), _statustypePrefab);
            tmp.gameObject.GetComponentInChildren<Image>().color = HubColorManager.GetColorStatus(issue.Status);
            tmp.gameObject.GetComponentInChildren<TMP_Text>().color = HubColorManager.GetColorStatus(issue.Status);

            _ui.Space(15);

            var tmp2 = _ui.TextLabel(HubColorManager.GetStringType(issue.Type), _statustypePrefab);
            tmp2.gameObject.GetComponentInChildren<Image>().color = HubColorManager.GetColorType(issue.Type);
            tmp2.gameObject.GetComponentInChildren<TMP_Text>().color = HubColorManager.GetColorType(issue.Type);

            _ui.Space(15);

            // Issue fields are arranged into the same section-to-rows shape that element
            // parameters use, so the loop below matches the element builder.
            Dictionary<string, Dictionary<string, string>> data = new Dictionary<string, Dictionary<string, string>>();
            data["Title"] = new Dictionary<string, string>();
            // Title and description use an empty key, so their rows show only the value.
            data["Title"][""] = issue.Title;
            data["Description"] = new Dictionary<string, string>();
            data["Description"][""] = issue.Description;
            data["Assignment Information"] = new Dictionary<string, string>();
            data["Assignment Information"]["Assigned to"] = issue.AssignedTo;
            // Dates are converted to local time and shown as day, abbreviated month and four-digit
            // year.
            data["Assignment Information"]["Due date"] = issue.DueDate.ToLocalTime().ToString("d MMM yyyy");
            data["Creation Information"] = new Dictionary<string, string>();
            data["Creation Information"]["Owner"] = issue.CreationAuthor;
            data["Creation Information"]["Creation date"] = issue.CreationDate.ToLocalTime().ToString("d MMM yyyy");
            data["Location Information"] = new Dictionary<string, string>();
            data["Location Information"]["Location Details"] = issue.Location;


            foreach (string propertyName in data.Keys)
            {
                GameObject subCaptionItem = Instantiate(_propertyTitle);
                subCaptionItem.transform.SetParent(_contentSpace.transform, false);
                subCaptionItem.transform.GetComponentInChildren<Text>().text = textInfo.ToTitleCase(propertyName);

                var d = data[propertyName];
                foreach (string key in d.Keys)
                {
                    string value = d[key];

                    // Fields that are empty, such as an unassigned issue, are skipped, but their
                    // section heading remains.
                    if (value == null || value == "") continue;

                    GameObject newProp;

                    if (key.Length + value?.Length >= (_isXR ? _VRLengthLimit : _KBLengthLimit))
                    {
                        newProp = Instantiate(_verticalPrefab);
                    }
                    else
                    {
                        newProp = Instantiate(_horizontalPrefab);
                    }

                    newProp.transform.SetParent(_contentSpace.transform, false);

                    Transform key_item = newProp.transform.Find("Key");
                    Component prop_item = newProp.transform.Find("Prop");
                    key_item.GetComponent<Text>().text = key;
                    prop_item.GetComponent<Text>().text = value;

                    //Force UI refresh so sizes get recalculated
                    LayoutRebuilder.ForceRebuildLayoutImmediate(key_item.transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(prop_item.transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(newProp.transform as RectTransform);

                    LayoutRebuilder.ForceRebuildLayoutImmediate(subCaptionItem.transform as RectTransform);
                }

                _ui.Space(10);
            }


            //Force UI refresh so sizes get recalculated
            LayoutRebuilder.ForceRebuildLayoutImmediate(_contentSpace.transform as RectTransform);
        }


        /// <summary>
        ///         This method ensures that the UGC exists
        ///
        ///         An empty guid means that the current UGC 
        ///         is cleared, therefore the panel is as well
        /// </summary>
        private void BuildUIForUGC(string guid)
        {
            // the gameobject is being destroyed
            if (this == null) return;

            // An empty guid means the selection was cleared: the placeholder is shown and the
            // content area emptied. Any other guid builds a page only if the content manager finds
            // the item; otherwise the page stays as the caller cleared it.
            if (guid == "")
            {
                if (_emptyPage != null) _emptyPage.SetActive(true); //no UGC selected to edit
                ClearMenu(true);
            }
            else
            {
                if (_emptyPage != null) _emptyPage.SetActive(false);
                if (UGCManager.Instance.TryGetUserGenerateContent(guid, out UserGenerateContent ugc))
                {
                    PopulatePage(ugc);
                }
            }
        }

        /// <summary>
        ///         Do the heavy work of actually creating
        ///         the UI gameobjects
        /// </summary>
        private void PopulatePage(UserGenerateContent ugc)
        {
            string title = "";

            // loc
            switch (ugc.Type)
            {
                // Both measurement kinds share one title. Types without a case use their enum name
                // in title case.
                case UserGenerateContent.UGCType.MeasurementAtoB:
                    title = "Measurement".Localize();
                    break;
                case UserGenerateContent.UGCType.AnnotationFreehand:
                    title = "Annotation".Localize();
                    break;
                case UserGenerateContent.UGCType.Comment:
                    title = "Comment".Localize();
                    break;
                case UserGenerateContent.UGCType.PlacedPrefab:
                    title = "Object".Localize();
                    break;
                case UserGenerateContent.UGCType.MeasurementThreeAxis:
                    title = "Measurement".Localize();
                    break;
                default:
                    title =  textInfo.ToTitleCase($"{ugc.Type}");
                    break;
            }

            string subtitle = "";

            // Content headers have no options checkbox and an empty subtitle.
            UpdateTitle(title, subtitle);

            _ui.Space();

            // When running standalone, freehand annotations, placed objects and comments get no
            // Delete button; every other combination does.
            if (!GlobalData.Options.IsStandalone ||
                     (!(ugc.Type == UserGenerateContent.UGCType.AnnotationFreehand ||
                       ugc.Type == UserGenerateContent.UGCType.PlacedPrefab ||
                       ugc.Type == UserGenerateContent.UGCType.Comment)))
            {
                var deleteButton = _ui.Button("Delete".Localize(), () =>
                {
                    // An open desktop document editor is reset before the content is removed.
                    if (UIHubDocumentEditor.KBVersion.Vis)
                    {
                        UIHubDocumentEditor.KBVersion.Reset();
                    }
                    UGCManager.Instance.Remove(ugc.Guid);
                });

                if (!_isXR)
                {
                    if (UIHubDocumentEditor.KBVersion.gameObject) //the KBUI page is active
                        UIHubDocumentEditor.KBVersion.RegisterObjects = new GameObject[] { deleteButton.gameObject };
                    else
                        VRUIDropdownManager.AddKBLayerObj(deleteButton.gameObject);
                    //VRUI dropdown manager is less efficient than UIHubDocumentEditor, better to create new UIHubDocumentEditor returning
                }
            }

            // Unlike the element page, the scroll reset here only happens while options are
            // expanded.
            if (_showOptions.Value && GetComponentInChildren<ScrollRect>())
                GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1;

            _ui.Space(15);


            // OBJECT
            if (ugc.Type == UserGenerateContent.UGCType.PlacedPrefab && !GlobalData.Options.IsStandalone)
            {
                // The inspector tool and the create-and-place layer mask are captured when the
                // button is built, not when it is clicked.
                var inspectorTool = _toolManager.GetTool(UserToolType.Inspector) as Inspector;
                var layerMask = _toolManager.GetTool(UserToolType.CreateAndPlace).GetEffectiveLayer();
                _ui.Button("Relocate".Localize(), () =>
                {
                    // The button toggles: clicking while a move is in progress stops it, and
                    // otherwise a new move starts.
                    if (!inspectorTool.IsMovingObject())
                    {
                        PlacedPrefab placable = UGCManager.Instance.Get<PlacedPrefab>(ugc.Guid);
                        if (placable != null)
                        {
                            ObjectLibraryItem previewItem;
                            var go = ugc.GetObjects()[0];

                            // The library id is the first two '/'-separated segments of the prefab
                            // path, so "Furniture/Chair/Variant" looks up "Furniture/Chair". A
                            // path with no '/' throws when arr[1] is read.
                            var arr = placable.Prefab.Split('/');
                            var id = $"{arr[0]}/{arr[1]}";
                            if (CreateAndPlaceLibrary.Instance.Library.TryGetValue(id, out previewItem))
                            {
                                // When the move ends, the new world position plus SceneOffSet and
                                // the yaw are written back into the item and stored through the
                                // content manager.
                                inspectorTool.OnMoveComplete = () =>
                                {
                                    placable.x = go.transform.position.x + BIMManager.SceneOffSet.x;
                                    placable.y = go.transform.position.y + BIMManager.SceneOffSet.y;
                                    placable.z = go.transform.position.z + BIMManager.SceneOffSet.z;
                                    placable.rotY = go.transform.eulerAngles.y;

                                    UGCManager.Instance.CreateOrUpdate(placable, ugc.Guid);
                                };
                                // During the move, the object follows the pointer's raycast hit
                                // against the create-and-place layers instead of the inspector's
                                // default handling.
                                inspectorTool.OnMoveUpdateOverride = (PointerManager pointerManager, GameObject _moveTarget) =>
                                {
                                    if (_moveTarget != null && _moveTarget.activeSelf)
                                    {
                                        Ray ray = pointerManager.GetRay();
                                        // The hit is taken from the pointer's raycast, restricted
                                        // to the captured layer mask.
                                        pointerManager.GetRaycastHit(out RaycastHit worldHit, false, true, overrideMask: layerMask);
                                        if (!inspectorTool.OnUIOrLocked())
                                        {
                                            // succeed
                                            _moveTarget.transform.position = worldHit.point;
                                            // assumes pointer origin is at model; which is currently always the case.
                                            float rotfix = Mathf.Rad2Deg * Mathf.Atan2(ray.direction.x, ray.direction.z) + previewItem.InitialRotationOffset;
                                            // The yaw faces along the pointer ray. A ray pointing
                                            // along +X gives Atan2(1, 0) = 90 degrees, plus the
                                            // library item's initial rotation offset.
                                            _moveTarget.transform.rotation = Quaternion.Euler(new Vector3(0.0f, rotfix, 0.0f));
                                        }
                                        else
                                        {
                                            // failed
                                            inspectorTool.ResetMovingPos();
                                        }
                                    }
                                };
                                // StartMoving runs only after both callbacks are set, so the first
                                // move update already uses the override.
                                inspectorTool.StartMoving(go);
                            }
                            else
                            {
                                UnityEngine.Debug.LogWarning($"Unable to get prefab: {placable.Prefab}");
                            }



                        }
                        else UnityEngine.Debug.LogWarning($"Unidentified ugc");

                    }
                    else
                    {
                        inspectorTool.StopMoving();
                    }
                });
            }


            // Measurements show their points in three blocks: raw, aligned to project north, and
            // site offset. The last two appear only when site info is valid.
            if (ugc.Type == UserGenerateContent.UGCType.MeasurementThreeAxis || ugc.Type == UserGenerateContent.UGCType.MeasurementAtoB)
            {
                //Translates the points to their descriptions
                CreateTitle("Base Measurement".Localize());
                // DisplayData points are stored as "(x, y, z)": brackets and spaces are trimmed
                // and the rest split on commas, so "(1.5, 2, 3)" yields 1.5, 2 and 3.
                string[] lPoints = (ugc.DisplayData["StartPoint"].Trim(new char[] { '(', ')', ' ' })).Split(',');

                float[] floats = new float[3];
                // TryParse uses the current culture and leaves 0 when a component does not parse,
                // so a malformed point reads as zero on that axis.
                float.TryParse(lPoints[0], out floats[0]);
                float.TryParse(lPoints[1], out floats[1]);
                float.TryParse(lPoints[2], out floats[2]);

                // Vector3 is a value type, so reusing the same array for the end point leaves the
                // start point unchanged.
                Vector3 globalStartPoint = new Vector3(floats[0], floats[1], floats[2]);


                string[] rPoints = ugc.DisplayData["EndPoint"].Trim(new char[] { '(', ')', ' ' }).Split(',');

                float.TryParse(rPoints[0], out floats[0]);
                float.TryParse(rPoints[1], out floats[1]);
                float.TryParse(rPoints[2], out floats[2]);

                Vector3 globalEndPoint = new Vector3(floats[0], floats[1], floats[2]);

                // For a start of (0, 0, 0) and an end of (3, 4, 0), the difference is (3, 4, 0)
                // and the distance is 5.000 m.
                Vector3 differences = globalEndPoint - globalStartPoint;
                //difference between x,y,z of the two points

                float distance = differences.magnitude;
                //xyz coords saved in same order as that of unity


                string xyzStartPoint = $"X: {globalStartPoint.x:0.000} m, Y: {globalStartPoint.z:0.000} m, Z: {globalStartPoint.y:0.000} m";
                // Displayed Y is Unity's z and displayed Z is Unity's y, so the text is Z-up. The
                // end point (3, 4, 0) reads "X: 3.000 m, Y: 0.000 m, Z: 4.000 m".
                string xyzEndPoint = $"X: {globalEndPoint.x:0.000} m, Y: {globalEndPoint.z:0.000} m, Z: {globalEndPoint.y:0.000} m";
                string xyzDifferences = $"X: {differences.x:0.000} m, Y: {differences.z:0.000} m, Z: {differences.y:0.000} m";
                string distanceval = $"{distance:0.000} m";

                // When the metric setting is off, each raw number is converted to text and then
                // rewritten in place by FractionConverter as feet and inches.
                if (!ReactiveStruct.GetGlobalValue<bool>("Settings", "MetricSystem"))
                {
                    var diX = globalStartPoint.x.ToString();
                    var diY = globalStartPoint.z.ToString();
                    var diZ = globalStartPoint.y.ToString();
                    FractionConverter.ReformatForFeetAndInches(ref diX);
                    FractionConverter.ReformatForFeetAndInches(ref diY);
                    FractionConverter.ReformatForFeetAndInches(ref diZ);
                    xyzStartPoint = $"X: {diX}, Y: {diY}, Z: {diZ}";

                    diX = globalEndPoint.x.ToString();
                    diY = globalEndPoint.z.ToString();
                    diZ = globalEndPoint.y.ToString();
                    FractionConverter.ReformatForFeetAndInches(ref diX);
                    FractionConverter.ReformatForFeetAndInches(ref diY);
                    FractionConverter.ReformatForFeetAndInches(ref diZ);
                    xyzEndPoint = $"X: {diX}, Y: {diY}, Z: {diZ}";

                    diX = differences.x.ToString();
                    diY = differences.z.ToString();
                    diZ = differences.y.ToString();
                    FractionConverter.ReformatForFeetAndInches(ref diX);
                    FractionConverter.ReformatForFeetAndInches(ref diY);
                    FractionConverter.ReformatForFeetAndInches(ref diZ);
                    xyzDifferences = $"X: {diX}, Y: {diY}, Z: {diZ}";

                    // The distance is converted the same way, so it loses the " m" suffix that the
                    // metric text carries.
                    distanceval = distance.ToString();
                    FractionConverter.ReformatForFeetAndInches(ref distanceval);
                }

                //Sending out the labels of the UGC
                CreateProp(_verticalPrefab, "Start Point".Localize(), xyzStartPoint);
                // Point rows use the vertical prefab for their long three-axis text; only the
                // single distance value uses the horizontal one.
                CreateProp(_verticalPrefab, "End Point".Localize(), xyzEndPoint);
                CreateProp(_verticalPrefab, "Difference".Localize(), xyzDifferences);
                CreateProp(_horizontalPrefab, "Distance".Localize(), distanceval);

                // The whole page is rebuilt here so these rows are sized before the site sections
                // are appended.
                LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform as RectTransform);

                if (BIMManager.Instance.HasValidSiteInfo())
                {
                    var projectNorth = BIMManager.Instance.GetSiteProjectNorth();
                    // The points are rotated about the up axis by minus the project north angle,
                    // and the difference is recomputed from the rotated points rather than rotated
                    // separately.
                    globalStartPoint = Quaternion.AngleAxis(-projectNorth, Vector3.up) * globalStartPoint;
                    globalEndPoint = Quaternion.AngleAxis(-projectNorth, Vector3.up) * globalEndPoint;
                    differences = globalEndPoint - globalStartPoint;

                    //Section for the site information
                    CreateTitle("Site Information".Localize());
                    // Altitude is written with three decimals in metres unless imperial units are
                    // selected.
                    var siteAltitude = $"{BIMManager.Instance.GetSiteAltitude():0.000} m";

                    var siteLocalStartPoint = $"X: {globalStartPoint.x:0.000} m, Y: {globalStartPoint.z:0.000} m, Z: {globalStartPoint.y:0.000} m";
                    var siteLocalEndPoint = $"X: {globalEndPoint.x:0.000} m, Y: {globalEndPoint.z:0.000} m, Z: {globalEndPoint.y:0.000} m";
                    var siteLocalDifferences = $"X: {differences.x:0.000} m, Y: {differences.z:0.000} m, Z: {differences.y:0.000} m";

                    if (!ReactiveStruct.GetGlobalValue<bool>("Settings", "MetricSystem"))
                    {

                        siteAltitude = BIMManager.Instance.GetSiteAltitude().ToString();
                        FractionConverter.ReformatForFeetAndInches(ref siteAltitude);

                        var sX = globalStartPoint.x.ToString();
                        var sY = globalStartPoint.z.ToString();
                        var sZ = globalStartPoint.y.ToString();
                        FractionConverter.ReformatForFeetAndInches(ref sX);
                        FractionConverter.ReformatForFeetAndInches(ref sY);
                        FractionConverter.ReformatForFeetAndInches(ref sZ);
                        siteLocalStartPoint = $"X: {sX}, Y: {sY}, Z: {sZ}";

                        sX = globalEndPoint.x.ToString();
                        sY = globalEndPoint.z.ToString();
                        sZ = globalEndPoint.y.ToString();
                        FractionConverter.ReformatForFeetAndInches(ref sX);
                        FractionConverter.ReformatForFeetAndInches(ref sY);
                        FractionConverter.ReformatForFeetAndInches(ref sZ);
                        siteLocalEndPoint = $"X: {sX}, Y: {sY}, Z: {sZ}";

                        sX = differences.x.ToString();
                        sY = differences.z.ToString();
                        sZ = differences.y.ToString();
                        FractionConverter.ReformatForFeetAndInches(ref sX);
                        FractionConverter.ReformatForFeetAndInches(ref sY);
                        FractionConverter.ReformatForFeetAndInches(ref sZ);
                        siteLocalDifferences = $"X: {sX}, Y: {sY}, Z: {sZ}";
                    }


                    CreateProp(_horizontalPrefab, "Altitude".Localize(), siteAltitude);
                    // The project north angle is always shown in degrees with three decimals,
                    // whatever the unit setting.
                    CreateProp(_verticalPrefab, "Project North (True north to true east)".Localize(), $"{projectNorth:0.000} Deg");

                    //Section for the aligned to project north section
                    CreateTitle("Project North Aligned Measurement".Localize());

                    CreateProp(_verticalPrefab, "Start Point".Localize(), siteLocalStartPoint);
                    CreateProp(_verticalPrefab, "End Point".Localize(), siteLocalEndPoint);
                    CreateProp(_verticalPrefab, "Difference".Localize(), siteLocalDifferences);




                }


                //Section for the true offsets
                if (BIMManager.Instance.HasValidSiteInfo())
                {
                    // The model offset values come straight from the site data and use the same
                    // unit switch as the other blocks.
                    CreateTitle("Model Offset".Localize());

                    var sElevation = $"{BIMManager.Instance.GetSiteElevation():0.000} m";
                    var sNSOffset = $"{BIMManager.Instance.GetSiteNSOffset():0.000} m";
                    var sEWOffset = $"{BIMManager.Instance.GetSiteEWOffset():0.000} m";

                    if (!ReactiveStruct.GetGlobalValue<bool>("Settings", "MetricSystem"))
                    {

                        sElevation = BIMManager.Instance.GetSiteElevation().ToString();
                        sNSOffset = BIMManager.Instance.GetSiteNSOffset().ToString();
                        sEWOffset = BIMManager.Instance.GetSiteEWOffset().ToString();
                        FractionConverter.ReformatForFeetAndInches(ref sElevation);
                        FractionConverter.ReformatForFeetAndInches(ref sNSOffset);
                        FractionConverter.ReformatForFeetAndInches(ref sEWOffset);
                    }

                    CreateProp(_horizontalPrefab, "Elevation".Localize(), sElevation);
                    CreateProp(_horizontalPrefab, "North/South Offset".Localize(), sNSOffset);
                    CreateProp(_horizontalPrefab, "East/West Offset".Localize(), sEWOffset);
                }


                //Force UI refresh so sizes get recalculated
                LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform as RectTransform);
            }

            //Building the additional information like materials
            if (ugc.GetComponentInChildren<UserGenerateContent.UIRepresentation>() != null)
                ugc.GetComponentInChildren<UserGenerateContent.UIRepresentation>().BuildUI(_contentSpace.GetComponent<RectTransform>());


            //Placing down the divider
            var divider = Instantiate(_divider);
            // The divider is added last, after any rows the content's own UI representation has
            // built into the content area, which closes the content page.
            divider.transform.SetParent(_contentSpace.transform, false);

            //Force UI refresh so sizes get recalculated
            LayoutRebuilder.ForceRebuildLayoutImmediate(_contentSpace.transform as RectTransform);
        }
    }
}
