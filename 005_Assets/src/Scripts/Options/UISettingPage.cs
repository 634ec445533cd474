/*
 * Builds a settings page in code, with tab buttons that pick one of several panels (graphics,
 * camera, cave, user, multi-user) for the local user's own UI root. Start creates the root context
 * and the tab row, then subscribes to the tab key so RebuildUI runs once at startup and again on
 * each tab change. RebuildUI throws away the previous scrollable inner context and builds the
 * chosen panel from scratch. Most widgets bind to global settings keys such as "Settings/HDR", and
 * visibility is driven by reactive properties derived from those keys. Enable and Disable only
 * toggle the separate XR tab holder, and OnDestroy disposes the root context.
 */
using System.IO;
using TMPro;
using UIFromCode;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using WelmeTor.UnityApp.Cave;
using WelmeTor.Viewer;

namespace WelmeTor.UnityApp.UI
{
    /// <summary>
    /// Settings page whose content is rebuilt per tab; layout and prefab choice depend on whether
    /// the UI root is XR, whether a cave setup is active, and whether the app runs standalone.
    /// </summary>
    public class UISettingPage : UINamedPageBase
    {
        /// <summary>
        /// Separate holder for the tab row in XR; when it is set and the UI is XR, the tabs are
        /// built there instead of on this page, and Enable/Disable show or hide it.
        /// </summary>
        [SerializeField] private GameObject _tabHolder;
        /// <summary>
        /// Set in Start before the ownership check, so Enable and Disable see the right value even
        /// on pages that build no UI.
        /// </summary>
        private bool _isXR;
        /// <summary>
        /// "VRUI/" or "KBUI/", so per-mode keys such as ShowGrid and ViewDistance are stored
        /// separately for VR and desktop.
        /// </summary>
        private string _prefix;
        /// <summary>
        /// Root context of the page; stays null when the UI root is not the local user's, which
        /// OnDestroy relies on.
        /// </summary>
        private UIContext _ctx;
        private bool _isCave;
        /// <summary>
        /// Scrollable context holding the current tab's widgets; disposed and replaced on every
        /// RebuildUI.
        /// </summary>
        private UIContext _innerUIContext;


        /// <summary>
        /// Key of the selected tab. It starts at "Graphics", so the first build shows that panel
        /// even in standalone mode, where no tab buttons exist.
        /// </summary>
        private ReactiveProperty<string> _tabSelection = new ReactiveProperty<string>("Graphics");
        /// <summary>
        /// Builds the tab row and hooks tab changes to RebuildUI; nothing is built unless the UI
        /// root belongs to the local user.
        /// </summary>
        private void Start()
        {
            _isXR = UserUIRoot.IsXR(transform);
            _isCave = GlobalData.Settings.caveSettings.IsActive;
            if (!UserUIRoot.IsMine(transform))
                return;

            // The tab row and the per-tab content both start from this context, even when the tab
            // row itself goes to the XR holder.
            _ctx = new UIContext(gameObject, true, true);
            UIContext ctx = _ctx;
            _prefix = _isXR ? "VRUI/" : "KBUI/";

            // Only XR swaps in a different tab button prefab; on desktop the null value is passed
            // to TabButton.
            GameObject tabButtView = null;
            if (_isXR)
                tabButtView = UIContext.GetPrefabByName("TabButtonTop");

            // In XR with a holder, the tabs get their own context on the holder, and the spacer is
            // skipped because the tab row no longer sits above the content.
            if (_isXR && _tabHolder != null)
                ctx = new UIContext(_tabHolder, true, true);
            else
                ctx.Space(8);

            ctx.ColumnLayoutBegin(5);
            // Standalone builds get no tab buttons at all, leaving the default "Graphics"
            // selection as the only reachable panel.
            if (!GlobalData.Options.IsStandalone)
            {
                // Each button gets the shared _tabSelection property and its tab key, which
                // RebuildUI compares against the strings used here.
                ctx.TabButton("Graphics".Localize(), _tabSelection, "Graphics", tabButtView);
                ctx.TabButton("Camera".Localize(), _tabSelection, "Camera", tabButtView);
                // The Cave tab only exists while cave settings are active; RebuildUI has a
                // matching "Cave" branch.
                if (GlobalData.Settings.caveSettings.IsActive)
                    ctx.TabButton("Cave".Localize(), _tabSelection, "Cave", tabButtView);
                ctx.TabButton("User".Localize(), _tabSelection, "User", tabButtView);
                ctx.TabButton("Multi".Localize(), _tabSelection, "Multi", tabButtView);
            }
            ctx.ColumnLayoutEnd();

            // A ReactiveProperty sends its current value on subscribe, so RebuildUI runs right
            // away for "Graphics"; DistinctUntilChanged stops repeat rebuilds when the same tab is
            // chosen again. The subscription lives as long as the context that holds the tabs.
            _tabSelection
                .DistinctUntilChanged()
                .Subscribe(_ => RebuildUI())
                .AddTo(ctx);
        }

        /// <summary>
        /// Shows the XR tab holder when the page is shown; for desktop pages or a missing holder it
        /// does nothing.
        /// </summary>
        public override void Enable()
        {
            if (!_isXR || _tabHolder == null)
            {
                return;
            }

            _tabHolder.SetActive(true);
        }

        /// <summary>
        /// Mirror of Enable: hides the XR tab holder so the tab row does not remain visible while
        /// the page is hidden.
        /// </summary>
        public override void Disable()
        {
            if (!_isXR || _tabHolder == null)
            {
                return;
            }

            _tabHolder.SetActive(false);
        }

        /// <summary>
        /// Rebuilds the content area for the current tab. Disposing the old inner context first
        /// removes the previous widgets and the reactive helpers created on it, so the old panel's
        /// subscriptions do not pile up across tab switches.
        /// </summary>
        private void RebuildUI()
        {
            if (_innerUIContext != null)
                _innerUIContext.Dispose();

            _innerUIContext = _ctx.CreateSubContextScrollable();
            UIContext innerUIContext = _innerUIContext;
            innerUIContext.Space(6);
            // These prefab overrides stay null on desktop; only cave or XR layouts pass the wide
            // variants to the widgets below.
            GameObject sliderWide = null;
            GameObject _buttWide = null;
            GameObject _radioButt = null;
            GameObject _textLabel = null;
            GameObject checkbox = null;

            if (_isCave || _isXR)
            {
                sliderWide = UIContext.GetPrefabByName("SliderWide");
                _buttWide = UIContext.GetPrefabByName("RadioButtonAsButtonWide");
                _radioButt = UIContext.GetPrefabByName("RadioButtonWide");
                _textLabel = UIContext.GetPrefabByName("TextLabelWide");
                checkbox = UIContext.GetPrefabByName("CheckBoxWide");
            }

            // Graphics panel: rendering mode and scene choice at the top, then controls whose
            // visibility follows the selected rendering mode.
            if (_tabSelection.Value == "Graphics")
            {
                innerUIContext.TextLabelFaded("Rendering Mode:".Localize(), _textLabel);
                innerUIContext.Space(15);
                innerUIContext.ColumnLayoutBegin(4);

                // The same button prefab serves both the rendering-mode row and the scene row
                // below.
                GameObject buttPrefab = UIContext.GetPrefabByName(!_isCave && !_isXR ? "IconButtonWithLabel" : "IconButtonWithLabelWide");

                // The four rendering modes write 0, 1, 3 or 4 into Session/RenderingMode; the
                // Transform lambdas below compare against exactly these values.
                innerUIContext
                        .RadioButtonAsButton("Normal".Localize(), "Session/RenderingMode", 0f, buttPrefab)
                        .Set<float>("TextOpacity", 0.65f)
                        .Set<string>("Icon", "Teapot Normal");

                innerUIContext
                        .RadioButtonAsButton("Sketch".Localize(), "Session/RenderingMode", 1f, buttPrefab)
                        .Set<float>("TextOpacity".Localize(), 0.65f)
                        .Set<string>("Icon", "Teapot Sketch");


                innerUIContext
                        .RadioButtonAsButton("X-Ray".Localize(), "Session/RenderingMode", 3f, buttPrefab)
                        .Set<float>("TextOpacity", 0.65f)
                        .Set<string>("Icon", "Teapot X-Ray");

                innerUIContext
                        .RadioButtonAsButton("Quality".Localize(), "Session/RenderingMode", 4f, buttPrefab)
                        .Set<float>("TextOpacity", 0.65f)
                        .Set<string>("Icon", "Teapot High Quality");
                innerUIContext.ColumnLayoutEnd();

                System.IObservable<float> renderingModeValue = ReactiveStruct.ObserveGlobalValue<float>("Session", "RenderingMode");
                // Visibility flags derived from the mode. Example: mode 3 gives lineVisible false,
                // xrayMode true, highQualityMode false and lineVisiblePerformanceMode true; mode 0
                // makes only lineVisible true.
                ReactiveProperty<bool> lineVisible = innerUIContext.Transform<float, bool>(renderingModeValue, x => x == 0f || x == 4f);
                ReactiveProperty<bool> sketchMode = innerUIContext.Transform<float, bool>(renderingModeValue, x => x == 1f);
                ReactiveProperty<bool> xrayMode = innerUIContext.Transform<float, bool>(renderingModeValue, x => x == 3f);
                ReactiveProperty<bool> highQualityMode = innerUIContext.Transform<float, bool>(renderingModeValue, x => x == 4f);
                ReactiveProperty<bool> lineVisiblePerformanceMode = innerUIContext.Transform<float, bool>(renderingModeValue, x => x == 4f || x == 3f || x == 1f);


                innerUIContext.Space(15);

                innerUIContext.ColumnLayoutBegin(5);

                innerUIContext
                        .RadioButtonAsButton("City Park".Localize(), "Settings/SceneChoice", "City", buttPrefab)
                        .Set<float>("TextOpacity", 0.65f)
                        .Set<string>("Icon", "Scene_City");

                innerUIContext
                        .RadioButtonAsButton("Green Field".Localize(), "Settings/SceneChoice", "Nature", buttPrefab)
                        .Set<float>("TextOpacity", 0.65f)
                        .Set<string>("Icon", "Scene Tree");

                innerUIContext
                        .RadioButtonAsButton("Steppe".Localize(), "Settings/SceneChoice", "Desert", buttPrefab)
                        .Set<float>("TextOpacity", 0.65f)
                        .Set<string>("Icon", "Scene Desert");

                innerUIContext
                        .RadioButtonAsButton("Sky Only".Localize(), "Settings/SceneChoice", "Ocean", buttPrefab)
                        .Set<float>("TextOpacity", 0.65f)
                        .Set<string>("Icon", "Scene-Sea");

                // Because && binds tighter than ||, the Custom scene shows for a non-client with a
                // non-empty panorama skybox setting, or for a client whose sky has loaded. The
                // check runs once per build and does not react to later changes.
                if (!GlobalData.Options.IsClient && !string.IsNullOrEmpty(GlobalData.Settings.panoramaSkybox) ||
                    GlobalData.Options.IsClient && WelmeTorSkyboxController.clientskyLoaded)
                    innerUIContext.RadioButtonAsButton("Custom", "Settings/SceneChoice", "Custom", buttPrefab)
                        .Set<float>("TextOpacity", 0.65f)
                        .Set<string>("Icon", "Scene Custom");

                innerUIContext.ColumnLayoutEnd();

                innerUIContext.Space(15);
                innerUIContext.Space(15);
                // The mode float is cast to int and then to RenderingMode for the label, so 4f
                // becomes mode 4 before it is turned into text.
                ReactiveProperty<string> visGraphicsNameText = innerUIContext.Transform(renderingModeValue, x => "Options for ".Localize() + WelmeTorRenderControl.GetGlobalInstance().RenderModeAsText((WelmeTorRenderControl.RenderingMode)(int)x).Localize() + ":");
                // The heading only appears for modes 1, 3 and 4; the plain mode 0 gets no "Options
                // for" title.
                innerUIContext.TextLabelFaded(null, _textLabel).Bind("Text", visGraphicsNameText).Bind("Active", lineVisiblePerformanceMode);
                innerUIContext.LineDividerWithoutMargins();
                innerUIContext.Space(15);
                // Three "Lines" checkboxes write to different keys, and only the one matching the
                // mode is active: Lines for modes 0 and 4, LinesXRay for 3, LinesSketch for 1.
                innerUIContext.Checkbox("Lines".Localize(), "Settings/Lines", checkbox).Bind("Active", lineVisible);
                innerUIContext.Checkbox("Lines".Localize(), "Settings/LinesXRay", checkbox).Bind("Active", xrayMode);
                innerUIContext.Checkbox("Lines".Localize(), "Settings/LinesSketch", checkbox).Bind("Active", sketchMode);
                innerUIContext
                        .Checkbox("Double-sided Geometry".Localize(), "Settings/DoubleSided", checkbox)
                        .Bind("Disable", "UI/DoubleSidedButtonDisabled");

                // Spacers also get the Active binding, so hidden sections leave no empty gaps.
                innerUIContext.Space(6).Bind("Active", lineVisible);
                innerUIContext
                        .RadioButton("Soft Shadows (faster)".Localize(), "Settings/ShadowStyle", "Soft", _radioButt)
                        .Bind("Active", lineVisible);
                innerUIContext
                        .RadioButton("Accurate Shadows (slower)".Localize(), "Settings/ShadowStyle", "Accurate", _radioButt).Bind("Active", lineVisible);


                innerUIContext.Space(15).Bind("Active", lineVisible);
                // Any shadow style other than "Accurate" counts as soft here, including an unset
                // value.
                ReactiveProperty<bool> soft = innerUIContext.Transform(ReactiveStruct.ObserveGlobalValue<string>("Settings", "ShadowStyle"), x => x != "Accurate");
                // The softness slider needs both a mode with lines and the soft style; for example
                // mode 4 with "Soft" shows it, and mode 4 with "Accurate" hides it.
                ReactiveProperty<bool> softEnabled = innerUIContext.CombineAnd(lineVisible, soft);
                innerUIContext.Slider("Shadow Softness".Localize(), "Settings/ShadowSoftness", default(Range), sliderWide).Bind("Active", softEnabled);
                innerUIContext.Space(15).Bind("Active", softEnabled);

                // Post-processing controls are grouped in one sub-context that only shows in
                // Quality mode (4).
                UIContext post = innerUIContext.CreateSubContext().Bind("Active", highQualityMode);
                post.Checkbox("Use Ambient Occlusion".Localize(), "Settings/AmbientOcclusion", checkbox);
                post.Space(8);

                post.Checkbox("HDR".Localize(), "Settings/HDR", checkbox);
                // Bloom and its spacer are bound straight to the Settings/HDR key, so they appear
                // only while HDR is checked.
                post.Slider("Bloom".Localize(), "Settings/HDRBloom", new Range(0f, 1f), sliderWide).Bind("Active", "Settings/HDR");
                post.Space(15).Bind("Active", "Settings/HDR");

                post.Space(8);
                post.Checkbox("Screen Space Reflection (SSR)".Localize(), "Settings/SSREnable", checkbox);
                // VR-related SSR options only show while SSR itself is enabled.
                UIContext ssr = post.CreateSubContext().Bind("Active", "Settings/SSREnable");
                ssr.Checkbox("Enable SSR During VR Usage".Localize(), "Settings/SSRWithVR", checkbox);
                // Both notes show together whenever SSR is allowed during VR.
                ssr.TextLabelFaded("SSR is not supported for VR".Localize(), _textLabel).Bind("Active", "Settings/SSRWithVR");
                ssr.TextLabelFaded("Enabling may impair VR performance".Localize(), _textLabel).Bind("Active", "Settings/SSRWithVR");

                ReactiveProperty<bool> SSRActive = post.GlobalProperty<bool>("Settings", "SSREnable");
                ReactiveProperty<bool> enableSSRVR = post.GlobalProperty<bool>("Settings", "SSRWithVR");
                // Shared reactive flag telling whether a VR user is present; it feeds both the
                // warning and the slider group below.
                var vrPresent = ReactToGlobalValues.Instance._vrUserPresent;
                ReactiveProperty<bool> ssrOffInVR = post.Not(vrPresent);

                // Warning condition: SSR on, VR user present, and SSR not allowed with VR.
                // Example: SSR on, VR present, SSRWithVR off gives true, so the warning shows and
                // the sliders below are hidden.
                ReactiveProperty<bool> notSupported = post.CombineAnd(SSRActive, post.CombineAnd(vrPresent, post.Not(enableSSRVR)));
                ssr.TextLabelFaded("SSR is turned off during VR Usage!".Localize(), _textLabel).Bind("Active", notSupported);
                ssr.Space(15).Bind("Active", notSupported);
                // SSR sliders are usable when no VR user is present or SSR is allowed during VR,
                // and SSR itself must be on.
                ReactiveProperty<bool> ssrAllowed = post.CombineOr(ssrOffInVR, enableSSRVR);
                ReactiveProperty<bool> SSRControlActive = post.CombineAnd(SSRActive, ssrAllowed);
                UIContext ssrControl = post.CreateSubContext().Bind("Active", SSRControlActive);
                ssrControl.Space(5);
                ssrControl.Slider("Make All Materials Glossier".Localize(), "Settings/SSRIncrease", new Range(0f, 1f), sliderWide);
                ssrControl.Slider("Opacity".Localize(), "Settings/SSRAmount", new Range(0f, 1f), sliderWide);
                ssrControl.Slider("Range".Localize(), "Settings/SSRRange", new Range(0f, 1f), sliderWide);
                ssrControl.Slider("Quality".Localize(), "Settings/SSRQuality", new Range(0f, 1f), sliderWide);

                ssrControl.Space(15);
                // Writes fixed defaults straight into the global settings; the sliders pick them
                // up through their bindings and need no rebuild.
                ssrControl.Button("Restore to Default".Localize(), delegate {
                    ReactiveStruct.SetGlobalValue("Settings", "SSRIncrease", 0.33f);
                    ReactiveStruct.SetGlobalValue("Settings", "SSRAmount", 0.5f);
                    ReactiveStruct.SetGlobalValue("Settings", "SSRRange", 0.25f);
                    ReactiveStruct.SetGlobalValue("Settings", "SSRQuality", 0.25f);
                });
                ssrControl.Space(25);

                post.Space(8);
                post.Checkbox("Advance Glass/ Window Settings".Localize(), "Settings/GOEnable", checkbox);
                // Glass sliders are only shown while the Settings/GOEnable checkbox is on.
                UIContext goPost = post.CreateSubContext().Bind("Active", "Settings/GOEnable");
                goPost.Space(15);
                goPost.Slider("Glass Opacity Threshold".Localize(), "Settings/GOThreshold", new Range(0f, 0.95f), sliderWide);
                goPost.Slider("Amount".Localize(), "Settings/GOAmount", new Range(0f, 2f), sliderWide);
                goPost.Slider("Wear and Dust".Localize(), "Settings/GOWearAndDust", new Range(0f, 2f), sliderWide);
                goPost.Slider("Glare".Localize(), "Settings/GOGlare", new Range(0f, 2f), sliderWide);
                goPost.Slider("Screen Space Reflection".Localize(), "Settings/GOReflection", new Range(0f, 2f), sliderWide);

                goPost.Space(15);

                // Resets the glass values to the same kind of fixed global defaults as the SSR
                // reset above.
                goPost.Button("Restore to Default".Localize(), delegate {
                    ReactiveStruct.SetGlobalValue("Settings", "GOThreshold", 0.6f);
                    ReactiveStruct.SetGlobalValue("Settings", "GOAmount", 1f);
                    ReactiveStruct.SetGlobalValue("Settings", "GOWearAndDust", 1f);
                    ReactiveStruct.SetGlobalValue("Settings", "GOGlare", 1f);
                    ReactiveStruct.SetGlobalValue("Settings", "GOReflection", 1f);
                });
                goPost.Space(25);



                // X-ray-only controls; each widget and its spacer carries the xrayMode binding, so
                // all of them hide together outside mode 3.
                innerUIContext.Checkbox("Highlight Colorful Materials".Localize(), "Settings/HighlightColorfulMaterials", checkbox).Bind("Active", xrayMode);

                innerUIContext.Space(8).Bind("Active", xrayMode);
                innerUIContext.Slider("Highlight Colorful Mat. Threshold".Localize(), "Settings/HighlightColMatThreshold", new Range(0f, 0.3f, 3f), sliderWide).Bind("Active", xrayMode);
                innerUIContext.Slider("Focus Range".Localize(), "Settings/XRayDepth", new Range(2f, 14f, 500f), sliderWide).Bind("Active", xrayMode);
                innerUIContext.Space(15).Bind("Active", xrayMode);

                innerUIContext.Space(15);
                innerUIContext.LineDividerWithoutMargins();
                innerUIContext.Space(15);
                // Sketch mode (1) shows a locked checkbox backed by a local property fixed at true
                // and not by a setting; every other mode shows the real Settings/ShadedStyle
                // checkbox.
                ReactiveProperty<bool> defaultShaded = innerUIContext.Transform<float, bool>(renderingModeValue, x => x != 1f);
                innerUIContext.Checkbox("Use Shaded Mode".Localize(), new ReactiveProperty<bool>(true), checkbox).Set<bool>("Disable", true).Bind("Active", sketchMode);
                innerUIContext.Checkbox("Use Shaded Mode".Localize(), "Settings/ShadedStyle", checkbox).Bind("Active", defaultShaded);
                innerUIContext.Checkbox("Use White Materials".Localize(), "Settings/WhiteMaterials", checkbox);

                innerUIContext.Space(15);
                innerUIContext.LineDividerWithoutMargins();
                innerUIContext.Space(15);

                // The grid key uses the VR or desktop prefix, so the two modes keep separate grid
                // settings; the UI/NoGrid key can disable the box.
                innerUIContext.Checkbox("Show Grid Lines".Localize(), _prefix + "ShowGrid", checkbox).Bind("Disable", "UI/NoGrid");

                // Standalone builds have no User tab, so the unit choice is offered here instead.
                if (GlobalData.Options.IsStandalone)
                {
                    innerUIContext.Space(20);
                    innerUIContext.TextLabelFaded("Unit of Measurement".Localize(), _textLabel);
                    innerUIContext.LineDividerWithoutMargins();
                    innerUIContext.Space(10);
                    innerUIContext.RadioButton("Use Metric System".Localize(), "Settings/MetricSystem", true, _radioButt);
                    innerUIContext.RadioButton("Use Imperial System".Localize(), "Settings/MetricSystem", false, _radioButt);
                }

                // The keyboard hint is only useful on desktop, so XR skips it.
                if (!_isXR)
                {
                    innerUIContext.Space(15);
                    innerUIContext.LineDividerWithoutMargins();
                    innerUIContext.Space(15);
                    innerUIContext.TextLabelFaded("Press \'Z\' to show/hide the UI".Localize(), _textLabel);
                }

                innerUIContext.Space(30);
            }
            else
            {
                // Camera panel: image adjustments for all modes, plus field of view and
                // mouse-control options only for plain desktop.
                if (_tabSelection.Value == "Camera")
                {
                    if (!_isXR && !_isCave)
                    {
                        innerUIContext.Slider("Field Of View".Localize(), "Settings/FieldOfView", new Range(20, 60, 100), sliderWide);
                        innerUIContext.Space(15);
                        innerUIContext.LineDividerWithoutMargins();
                        innerUIContext.Space(15);
                    }

                    innerUIContext.Checkbox("Quick Mastering".Localize(), "Settings/QuickMastering", checkbox);
                    innerUIContext.Space(15);
                    innerUIContext.Slider("Brightness".Localize(), "Settings/Brightness", new Range(-1f, 1f), sliderWide);
                    innerUIContext.Space(15);
                    innerUIContext.Slider("Allow Overexposure".Localize(), "Settings/Contrast", new Range(-1f, 1f), sliderWide);
                    innerUIContext.Space(15);
                    innerUIContext.Slider("Saturation".Localize(), "Settings/Saturation", new Range(-1f, 1f), sliderWide);
                    innerUIContext.Space(15);
                    innerUIContext.Slider("Color Warmth".Localize(), "Settings/ColorWarmth", new Range(-1f, 1f), sliderWide);

                    if (!_isXR && !_isCave)
                    {
                        innerUIContext.Space(20);
                        innerUIContext.TextLabelFaded("Camera Controls".Localize() + ":", _textLabel);
                        innerUIContext.LineDividerWithoutMargins();
                        innerUIContext.Space(10);
                        innerUIContext.Checkbox("Invert Controls".Localize(), "Settings/InvertUpDown", checkbox);
                        innerUIContext.Checkbox("Revit Controls".Localize(), "Settings/OrbitMode", checkbox);
                    }

                    innerUIContext.Space(30);
                    // The label reads the ViewDistance key of the current prefix and rounds it to
                    // two decimals; for example 123.456 becomes 12345.6, rounds to 12346, and
                    // shows as "123.46 m".
                    innerUIContext
                        .Slider("Camera Render Distance", _prefix + "ViewDistance", new Range(10f, 500f, 1000f), sliderWide)
                        .Bind("Text", innerUIContext.Transform<float, string>(ReactiveStruct.ObserveGlobalValue<float>(_isXR ? "VRUI" : "KBUI", "ViewDistance"), x => "Camera Render Distance".Localize() + " : " + string.Format("{0:0.00}", Mathf.Round(x * 100f) / 100f) + " m"));
                }
                else if (_tabSelection.Value == "User")
                {
                    // Desktop users set name, height and color here; XR users only get a height
                    // offset.
                    if (!_isXR)
                    {
                        innerUIContext.TextLabelFaded("User Name".Localize() + ":", _textLabel);
                        innerUIContext.InputField("KBUI/LocalUserName", null, null, null).Set<string>("Placeholder", "Enter user name");
                        innerUIContext.Space(15);
                        innerUIContext.TextLabelFaded("User Height (Desktop)".Localize() + ":", _textLabel);
                        // Height is stored in metres and shown in whole centimetres, so 1.7
                        // displays as "170 cm".
                        var heightValue = innerUIContext.Transform<float, string>(ReactiveStruct.ObserveGlobalValue<float>("KBUI", "UserHeight"), x => Mathf.RoundToInt(x * 100) + " cm");
                        innerUIContext.Slider("KBUI/UserHeight", new Range(1f, 1.7f, 2.5f), sliderWide).Bind("Text", heightValue);
                        innerUIContext.Space(20);

                        if (!_isXR)
                        {
                            innerUIContext.TextLabelFaded("Multi User Color".Localize(), _textLabel);
                            innerUIContext.Space(15);
                            innerUIContext.ColumnLayoutBegin(3);
                            GameObject colorSelecter = UIContext.GetPrefabByName("UIColorSelectionButton");
                            // One color button per entry in User.COLOR_CODE; the index is cast to
                            // UserColor, and its name serves as both the label and the value
                            // written into the local user's color.
                            for (var i = 0; i < User.COLOR_CODE.Count; i++)
                            {
                                innerUIContext.RadioButtonAsButton(((UserColor)i).ToString(), new UIBinding(User.LocalInstance.userColor), ((UserColor)i).ToString(), colorSelecter).gameObject.transform.GetComponent<ColorSelectorButton>().SetUpColor((UserColor)i);
                                // Starts a new row after every third button: after indexes 2, 5, 8
                                // and so on, the row closes and a new one of three columns opens.
                                if ((i + 1) % 3 == 0 && i != 0)
                                {
                                    innerUIContext.ColumnLayoutEnd();
                                    innerUIContext.Space(5);
                                    innerUIContext.ColumnLayoutBegin(3);
                                }
                            }
                            // Closes the last open row, whether or not it was full.
                            innerUIContext.ColumnLayoutEnd();
                            innerUIContext.Space(20);
                        }
                    }
                    else
                    {
                        innerUIContext.TextLabelFaded("User Height Offset (VR)".Localize() + ":", _textLabel);
                        // Offset in metres shown as centimetres; -0.3 displays as "-30 cm".
                        var heightOffsetValue = innerUIContext.Transform<float, string>(ReactiveStruct.ObserveGlobalValue<float>("VRUI", "UserHeightOffset"), x => Mathf.RoundToInt(x * 100) + " cm");
                        innerUIContext.Slider("VRUI/UserHeightOffset", new Range(-0.75f, 0f, 0.75f), sliderWide).Bind("Text", heightOffsetValue);
                    }

                    innerUIContext.Space(15);
                    innerUIContext.LineDividerWithoutMargins();
                    innerUIContext.Space(15);
                    innerUIContext.Checkbox("Walk Mode (Desktop)".Localize(), "KBUI/WalkMode", checkbox);
                    innerUIContext.Checkbox("Walk Mode (VR User)".Localize(), "VRUI/WalkMode", checkbox);
                    // Disabled when the model has no doors or either walk mode is on. The door
                    // count is polled every frame, and the combined result is true if any of the
                    // three inputs is true.
                    innerUIContext
                        .Checkbox("Open Doors in Fly mode".Localize(), "Settings/AutoHideDoor", checkbox)
                        .Bind(
                            "Disable",
                            new UIBinding(
                                Observable.EveryUpdate().Select(x => BIMManager.Instance.Doors.Count == 0).ToReactiveProperty()
                                    .CombineLatest(ReactiveStruct.GetGlobalDict("VRUI").GetValueAsObservable<bool>("WalkMode").CombineLatest(ReactiveStruct.GetGlobalDict("KBUI").GetValueAsObservable<bool>("WalkMode")
                                        , (bool l, bool r) => l || r), (bool l, bool r) => l || r).ToReactiveProperty()));
                    innerUIContext.Space(20);
                    innerUIContext.TextLabelFaded("Unit of Measurement".Localize(), _textLabel);
                    innerUIContext.LineDividerWithoutMargins();
                    innerUIContext.Space(10);
                    innerUIContext.RadioButton("Use Metric System".Localize(), "Settings/MetricSystem", true, _radioButt);
                    innerUIContext.RadioButton("Use Imperial System".Localize(), "Settings/MetricSystem", false, _radioButt);
                    innerUIContext.Space(10);
                    innerUIContext.LineDividerWithoutMargins();
                    innerUIContext.Space(10);
                    innerUIContext.Checkbox("Preview Measuring box".Localize(), "Settings/MeasureBox", checkbox);

                    innerUIContext.Space(30);
                }
                else if (_tabSelection.Value == "Cave")
                {
                    // Whether a saved cave file exists is checked once when the panel is built,
                    // and that decides if the button loads or saves.
                    bool hasCaveSettingJson = File.Exists(Path.Combine(Application.persistentDataPath, "cave"));
                    innerUIContext.Button(hasCaveSettingJson ? "Load cave settings" : "Save cave settings", delegate
                    {
                        if (hasCaveSettingJson)
                            CaveManager.LoadCaveSetting();
                        else
                            CaveManager.SaveCaveSetting();
                        // Rebuilding after the load or save refreshes the button label and the
                        // sliders with the new file state and values.
                        RebuildUI();
                    });
                    innerUIContext.TextLabelFaded("3D strength".Localize() + ": ", _textLabel);
                    // Separation is shown as a percentage of its 0.12 maximum; for example 0.06
                    // displays as "50 %".
                    innerUIContext.Slider(new UIBinding("Separation", ReactiveStruct.GetGlobalDict("Cave")), new Range(0f, 0.12f), sliderWide)
                        .Bind("Text", innerUIContext.Transform<float, string>(ReactiveStruct.ObserveGlobalValue<float>("Cave", "Separation"), x => "" + Mathf.RoundToInt(x / 0.12f * 100f) + " %"));

                    innerUIContext.TextLabelFaded("Wall width".Localize() + ": ", _textLabel);
                    innerUIContext.Slider(new UIBinding("WallWidth", ReactiveStruct.GetGlobalDict("Cave")), new Range(1f, 5f), sliderWide)
                        .Bind("Text", innerUIContext.Transform<float, string>(ReactiveStruct.ObserveGlobalValue<float>("Cave", "WallWidth"), x => string.Format("{0:0.00}", (float)((double)Mathf.Round(x * 100f) / 100.0)) + " m"));

                    innerUIContext.TextLabelFaded("Distance to front wall".Localize() + ": ", _textLabel);
                    innerUIContext.Slider(new UIBinding("DistanceToWall", ReactiveStruct.GetGlobalDict("Cave")), new Range(0.5f, 5f), sliderWide)
                            .Bind("Text", innerUIContext.Transform<float, string>(ReactiveStruct.ObserveGlobalValue<float>("Cave", "DistanceToWall"), x => string.Format("{0:0.00}", (float)((double)Mathf.Round(x * 100f) / 100.0)) + " m"));

                    innerUIContext.TextLabelFaded("Angle between left and front wall".Localize() + ": ", _textLabel);
                    // Angles are rounded to one decimal and then formatted with no decimals, so
                    // 134.56 becomes 134.6 and shows as "135 degree".
                    innerUIContext.Slider(new UIBinding("LeftAngle", ReactiveStruct.GetGlobalDict("Cave")), new Range(90f, 180f), sliderWide)
                            .Bind("Text", innerUIContext.Transform<float, string>(ReactiveStruct.ObserveGlobalValue<float>("Cave", "LeftAngle"), x => string.Format("{0:0}", (float)((double)Mathf.Round(x * 10f) / 10.0)) + " degree"));

                    innerUIContext.TextLabelFaded("Angle between right and front wall".Localize() + ": ", _textLabel);
                    innerUIContext.Slider(new UIBinding("RightAngle", ReactiveStruct.GetGlobalDict("Cave")), new Range(90f, 180f), sliderWide)
                            .Bind("Text", innerUIContext.Transform<float, string>(ReactiveStruct.ObserveGlobalValue<float>("Cave", "RightAngle"), x => string.Format("{0:0}", (float)((double)Mathf.Round(x * 10f) / 10.0)) + " degree"));

                    innerUIContext.TextLabelFaded("User height".Localize() + ": ", _textLabel);
                    innerUIContext.Slider(new UIBinding("UserHeight", ReactiveStruct.GetGlobalDict("Cave")), new Range(0.5f, 3f), sliderWide)
                            .Bind("Text", innerUIContext.Transform<float, string>(ReactiveStruct.ObserveGlobalValue<float>("Cave", "UserHeight"), x => string.Format("{0:0.00}", (float)((double)Mathf.Round(x * 100f) / 100.0)) + " m"));

                    innerUIContext.TextLabelFaded("Screen distance above floor".Localize() + ": ", _textLabel);
                    innerUIContext.Slider(new UIBinding("DistanceAboveFloor", ReactiveStruct.GetGlobalDict("Cave")), new Range(0f, 2f), sliderWide)
                            .Bind("Text", innerUIContext.Transform<float, string>(ReactiveStruct.ObserveGlobalValue<float>("Cave", "DistanceAboveFloor"), x => string.Format("{0:0.00}", (float)((double)Mathf.Round(x * 100f) / 100.0)) + " m"));

                    innerUIContext.Space(20);
                    innerUIContext.TextLabelFaded("Horizontal Offset".Localize() + ": ", _textLabel);
                    // The offset range is fixed from the wall width at build time; for a 3 m wall
                    // it is -1.5 to 1.5 m, and a later width change only affects the range after
                    // the next rebuild.
                    float wallWidth = ReactiveStruct.GetGlobalValue<float>("Cave", "WallWidth");
                    // The stored offset is in metres but shown times 100 with two decimals, so
                    // 0.25 displays as "25.00 cm".
                    innerUIContext.Slider(new UIBinding("OffsetX", ReactiveStruct.GetGlobalDict("Cave")), new Range(-wallWidth / 2f, wallWidth / 2f), sliderWide)
                            .Bind("Text", innerUIContext.Transform<float, string>(ReactiveStruct.ObserveGlobalValue<float>("Cave", "OffsetX"), x => string.Format("{0:0.00}", x * 100f) + " cm"));

                    innerUIContext.Space(20);
                    innerUIContext.LineDividerWithoutMargins();
                    innerUIContext.Space(20);
                    innerUIContext.Checkbox("Flip eyes for front wall".Localize(), new UIBinding("FlipFront", ReactiveStruct.GetGlobalDict("Cave")), checkbox);

                    // Flip options for the side walls appear only when those screens are
                    // configured.
                    if (GlobalData.Settings.caveSettings.ScreenLeft)
                        innerUIContext.Checkbox("Flip eyes for left wall".Localize(), new UIBinding("FlipLeft", ReactiveStruct.GetGlobalDict("Cave")), checkbox);

                    if (GlobalData.Settings.caveSettings.ScreenRight)
                        innerUIContext.Checkbox("Flip eyes for right wall".Localize(), new UIBinding("FlipRight", ReactiveStruct.GetGlobalDict("Cave")), checkbox);

                    innerUIContext.Space(20);
                    innerUIContext.LineDividerWithoutMargins();
                    innerUIContext.Space(20);

                    innerUIContext.TextLabelFaded("Control Settings".Localize() + ": ", _textLabel);
                    // Speeds are rounded to one decimal for display; for example 7.46 shows as
                    // "7.5 Mouse Speed".
                    innerUIContext.Slider(new UIBinding("MouseSpeed", ReactiveStruct.GetGlobalDict("Cave")), new Range(1f, 15f), sliderWide)
                            .Bind("Text", innerUIContext.Transform<float, string>(ReactiveStruct.ObserveGlobalValue<float>("Cave", "MouseSpeed"), x => string.Format("{0:0.0}", (float)((double)Mathf.Round(x * 10f) / 10.0)) + " " + "Mouse Speed".Localize()));
                    innerUIContext.Slider(new UIBinding("WalkSpeed", ReactiveStruct.GetGlobalDict("Cave")), new Range(1f, 10f), sliderWide)
                            .Bind("Text", innerUIContext.Transform<float, string>(ReactiveStruct.ObserveGlobalValue<float>("Cave", "WalkSpeed"), x => string.Format("{0:0.0}", (float)((double)Mathf.Round(x * 10f) / 10.0)) + " " + "Walk Speed".Localize()));

                    innerUIContext.Checkbox("Allow Look up and down".Localize(), "Cave/VerticalAdjust", checkbox);
                    innerUIContext.Checkbox("Presentor Mode".Localize(), "Cave/PresentorInput", checkbox);

                    // Disabled through the BIM manager's no-doors flag instead of the per-frame
                    // poll used in the User tab.
                    innerUIContext.Checkbox("Auto Open Doors".Localize(), "Settings/AutoHideDoor", checkbox).Bind("Disable", new UIBinding(BIMManager.Instance._noDoors));
                }
                else if (_tabSelection.Value == "Multi")
                {
                    // Multi-user panel: desktop VR handling, push-to-talk, echo cancelling, and
                    // the microphone device list.
                    innerUIContext.TextLabelFaded("Multi-User Behaviour".Localize() + ":", _textLabel);
                    innerUIContext.LineDividerWithoutMargins();
                    innerUIContext.Space(10);
                    // Disabled while no XR device is present, polled every frame;
                    // DistinctUntilChanged only passes on changes.
                    if (!_isXR)
                        innerUIContext.Checkbox("Ignore VR on desktop's UI".Localize(), "KBUI/DisableVR").Bind("Disable", new UIBinding(Observable.EveryUpdate().Select(_ => !XRDevice.isPresent).DistinctUntilChanged().ToReactiveProperty()));

                    // True while the voice chat wrapper reports no devices; polled every frame and
                    // used both to lock push-to-talk and to redraw the device list.
                    ReactiveProperty<bool> noMicrophone = Observable.EveryUpdate().Select(x => VoiceChatWrapper.Instance.Devices.Count == 0).DistinctUntilChanged().ToReactiveProperty();


                    innerUIContext.Space(20);
                    innerUIContext.TextLabelFaded("Voice Chat Settings".Localize() + ":", _textLabel);
                    innerUIContext.LineDividerWithoutMargins();
                    innerUIContext.Space(10);
                    innerUIContext.Checkbox(_isXR ? "Hold left trigger to talk".Localize() : "Press and hold [M] key to talk".Localize()
                        , new UIBinding(User.LocalInstance.RxPushToTalk), checkbox).Bind("Disable", new UIBinding(noMicrophone));
                    innerUIContext.Space(10);


                    innerUIContext.TextLabelFaded("Echo cancelling amount".Localize() + ":", _textLabel);
                    innerUIContext.Space(10);

                    innerUIContext.ColumnLayoutBegin(4);
                    // The labels differ from the stored values: "None" writes "Disabled" and
                    // "Medium" writes "Moderate".
                    innerUIContext.RadioButtonAsButton("None".Localize(), new UIBinding(VoiceChatWrapper.Instance.EchoCancellingRp), "Disabled", _buttWide);
                    innerUIContext.RadioButtonAsButton("Low".Localize(), new UIBinding(VoiceChatWrapper.Instance.EchoCancellingRp), "Low", _buttWide);
                    innerUIContext.RadioButtonAsButton("Medium".Localize(), new UIBinding(VoiceChatWrapper.Instance.EchoCancellingRp), "Moderate", _buttWide);
                    innerUIContext.RadioButtonAsButton("High".Localize(), new UIBinding(VoiceChatWrapper.Instance.EchoCancellingRp), "High", _buttWide);

                    innerUIContext.ColumnLayoutEnd();
                    innerUIContext.Space(10);

                    // Holds only the microphone section so it can be cleared and refilled on its
                    // own without touching the rest of the panel.
                    var device_ctx = innerUIContext.CreateSubContextSkipContainer();
                    // Fills the section once at build time from the current device list, before
                    // the per-frame poll has reported anything.
                    if (VoiceChatWrapper.Instance.DevicesRp.Count == 0)
                    {
                        device_ctx.Clear();
                        device_ctx.Space(10);
                        device_ctx.TextLabelFaded("No microphone detected".Localize(), _textLabel);
                        device_ctx.LineDividerWithoutMargins();
                        device_ctx.Space(10);
                    }
                    else
                    {
                        device_ctx.Clear();
                        device_ctx.Space(20);
                        device_ctx.TextLabelFaded("Select input device".Localize() + ":", _textLabel);
                        device_ctx.Space(10);
                        // One radio button per device name; the chosen name is written into the
                        // wrapper's current-device property.
                        device_ctx.List(VoiceChatWrapper.Instance.DevicesRp, (item, mic) => item.RadioButton(mic, new UIBinding(VoiceChatWrapper.Instance.CurrentDeviceRp), mic, _radioButt));
                    }

                    // Redraws the device section each time the polled no-microphone state flips;
                    // Clear runs first so content never stacks up.
                    innerUIContext.SubscribeTo(noMicrophone, x3 =>
                    {
                        if (x3)
                        {
                            device_ctx.Clear();
                            device_ctx.Space(10);
                            device_ctx.TextLabel("No microphone detected".Localize(), _textLabel);
                            device_ctx.Space(10);

                        }
                        else
                        {
                            device_ctx.Clear();
                            device_ctx.Space(20);
                            device_ctx.TextLabelFaded("Select input device".Localize() + ":", _textLabel);
                            device_ctx.Space(10);
                            device_ctx.List(VoiceChatWrapper.Instance.DevicesRp, (item, mic) => item.RadioButton(mic, new UIBinding(VoiceChatWrapper.Instance.CurrentDeviceRp), mic, _radioButt));
                        }

                    });

                    innerUIContext.Space(30);
                }
                else
                {
                    // Fallback for a tab key with no matching branch; it shows the unknown value
                    // instead of an empty panel.
                    innerUIContext.TextLabelFaded("Error, tab selection was:" + _tabSelection.Value, _textLabel);
                    innerUIContext.Space(30);
                }
            }
        }

        /// <summary>
        /// Pages that never built UI because they were not owned still have a null _ctx, so nothing
        /// is disposed for them.
        /// </summary>
        private void OnDestroy()
        {
            if (_ctx == null)
                return;

            _ctx.Dispose();
            // Clearing the field makes a second OnDestroy call do nothing.
            _ctx = null;
        }
    }
}
