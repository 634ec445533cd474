/*
 * Builds the bottom toolbar of a user's UI at runtime and wires its buttons to user, camera, tool
 * and presentation state. Awake removes the panel unless it belongs to XR or to the local user.
 * Start then turns polled per-frame values and global ReactiveStruct entries into reactive
 * properties. Each button is created through UIContext only when its holder is assigned and
 * active. Buttons for the Tools, Controls and Collab drop-downs each own a bool property that
 * opens and closes the drop-down, and the property is forced back to false when the relevant state
 * changes. Keyboard and XR layouts differ in tooltips, disable sources and how drop-downs are
 * closed.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System.Linq;
using System;
using UIFromCode;
using WelmeTor.BIM;

namespace WelmeTor.UnityApp.UI
{
    public class UIBottomPanel : MonoBehaviour
    {
        /// <summary>
        /// Button prefab passed to UIContext for plain buttons such as Home, Tools, Controls, the
        /// keyboard Collab button and More.
        /// </summary>
        [SerializeField]
        private GameObject _defaultButtonPrefab = null;
        /// <summary>
        /// Prefab for the radio-style Teleport and Inspect buttons, which are bound to the current
        /// tool.
        /// </summary>
        [SerializeField]
        private GameObject _toolButtonPrefab = null;
        /// <summary>
        /// Prefab used only for the button placed in the second collab holder.
        /// </summary>
        [SerializeField]
        private GameObject _collabButtonPrefab = null;
        [SerializeField]
        private GameObject _homeButtonHolder = null;
        [SerializeField]
        private GameObject _teleportButtonHolder = null;
        [SerializeField]
        private GameObject _inspectButtonHolder = null;
        [SerializeField]
        private GameObject _toolsButtonHolder = null;
        /// <summary>
        /// Drop-down shown while the Tools button's toggle flag is true.
        /// </summary>
        [SerializeField]
        private GameObject _toolDropDownHolder = null;
        [SerializeField]
        private GameObject _configButtonHolder = null;
        [SerializeField]
        private GameObject _configDropDownHolder;
   
        [SerializeField]
        private GameObject _collabButtonHolder = null;
        /// <summary>
        /// Second holder for a Collab button; in XR it is the only collab button, since the first
        /// holder gets one only on keyboard.
        /// </summary>
        [SerializeField]
        private GameObject _collabButtonHolder2 = null;
        [SerializeField]
        private GameObject _collabDropDownHolder = null;
        /// <summary>
        /// Shown only while some user is presenting, and hidden outright in standalone builds.
        /// </summary>
        [SerializeField]
        private GameObject _followContainer = null;

        [SerializeField]
        private GameObject _moreButtonHolder = null;

        [SerializeField]
        private GameObject _helpButtonHolder = null;

        /// <summary>
        /// Help content swapped with _revitHelp according to the Settings OrbitMode value: this one
        /// is active while OrbitMode is false.
        /// </summary>
        [SerializeField]
        private GameObject _defaultHelp = null;

        [SerializeField]
        private GameObject _revitHelp = null;

        /// <summary>
        /// Runs before Start, so a panel that is neither XR nor owned by the local user is
        /// destroyed before any subscription or button is created.
        /// </summary>
        void Awake()
        {
            if (!UserUIRoot.IsXR(transform) && !UserUIRoot.IsMine(transform))
            {
                Destroy(gameObject);
                return;
            }
        }

        /// <summary>
        /// Seconds the Home button has stayed disabled since the last click; reset on each click
        /// and advanced by the per-frame subscription in Start.
        /// </summary>
        float disableTimer = 0;
        void Start()
        {
            User user = GetComponentInParent<User>();
            bool isXR = UserUIRoot.IsXR(transform);
            // Prefix names the ReactiveStruct dictionary used for WalkMode and ShowSidePanel,
            // keeping keyboard and VR settings separate.
            string prefix = isXR ? "VRUI" : "KBUI";
            UserToolManager toolManager = isXR ? user.XRToolManager : user.KBToolManager;

            // Polls the welcome-room flag every frame; DistinctUntilChanged means subscribers see
            // only actual changes, not one value per frame.
            var robbyMode = Observable.EveryUpdate()
                .Select(x => user.InWelcomeRoom).DistinctUntilChanged().ToReactiveProperty();

            // True while PresenterID is non-empty, that is, while some presenter is set.
            var presenting = Observable.EveryUpdate()
                .Select(_ => user.PresenterID != "").DistinctUntilChanged().ToReactiveProperty();

            // True in the welcome room or while a presenter exists; drives the Home button's
            // switch to an Enter label and icon.
            var globalPresenting = robbyMode.CombineLatest(presenting, (l, r) => l || r ).ToReactiveProperty();

            var isFixed = Observable.EveryUpdate()
                .Select(x => DesktopCameraController.Instance.ControlType == CameraControlType.Fix).DistinctUntilChanged().ToReactiveProperty();

            // The HUD counts as mirrored only for keyboard UI with the fixed camera control type;
            // in XR this is always false.
            var isHudMirrored = isFixed.Select(x => x && !isXR).DistinctUntilChanged().ToReactiveProperty();
            // Empty text when not mirrored, so the tooltip has nothing to say in the normal case.
            var telDisableText = isHudMirrored.Select(a => a ? TooltipHoverTrigger.TOOL_DISABLE_MIRROR.Localize() : "").ToReactiveProperty();
            var telDisableTextCollab = user.RxInOtherPresentation.Select(a => a ? TooltipHoverTrigger.TOOL_DISABLE_PRESENT.Localize() : "").ToReactiveProperty();

            // Brief lockout flag for the Home button, set on click and cleared by the timer below.
            ReactiveProperty<bool> tempHomeDisabled = new ReactiveProperty<bool>(false);
            Observable.EveryUpdate()
                .Select(_ => tempHomeDisabled.Value)
                .Subscribe(a =>
                {
                    // While the lockout is on, deltaTime accumulates; at 60 fps (about 0.0167 s
                    // per frame) the 14th frame pushes the total to about 0.233 s, past 0.225, and
                    // re-enables the button.
                    if (a)
                    {
                        disableTimer += Time.deltaTime;
                        if(disableTimer > 0.225f)
                            tempHomeDisabled.Value = false;
                    }
                }).AddTo(this);

            if (_homeButtonHolder != null && _homeButtonHolder.activeSelf)
            {
                var uicHome = new UIContext(_homeButtonHolder, true, true);
                // Toggles between the welcome room and the model; after leaving the room, the
                // first viewport, if any, sets the camera pose.
                var homeButton = uicHome.Button("Home", () =>
                {
                    // Lockout and timer reset come first so the button is disabled for the whole
                    // short window that follows the click.
                    tempHomeDisabled.Value = true;
                    disableTimer = 0;
                    user.ChangeViewState(!user.InWelcomeRoom);
                    // InWelcomeRoom is read again after ChangeViewState, so the camera moves only
                    // when the click took the user out of the welcome room.
                    if (!user.InWelcomeRoom && BIMManager.Instance.Viewports.Count > 0)
                    {
                        var viewport = BIMManager.Instance.Viewports[0];
                        // Builds the viewport's orientation from its stored forward and up
                        // vectors.
                        var rot = UnityEngine.Quaternion.LookRotation(new UnityEngine.Vector3(viewport.Forward_x, viewport.Forward_y, viewport.Forward_z),
                            new UnityEngine.Vector3(viewport.Up_x, viewport.Up_y, viewport.Up_z));

                        if (User.LocalInstance != null)
                        {
                            // Viewport positions are shifted by BIMManager.SceneOffSet into scene
                            // space before the keyboard camera is placed.
                            User.LocalInstance.SetKBCameraPos(new UnityEngine.Vector3(viewport.Pos_x, viewport.Pos_y, viewport.Pos_z) - BIMManager.SceneOffSet, false);
                            User.LocalInstance.SetKBCameraRot(rot, false);
                            if (User.LocalInstance.XRRig != null)
                            {
                                // The XR rig is rotated first, then teleported to the rig position
                                // for the viewport's head position. The target is offset from it
                                // by 1 unit along the XR camera's forward, 0.75 to its right and
                                // 0.75 below.
                                User.LocalInstance.RotateXRTo(rot);
                                User.LocalInstance.TeleportXRTo(User.LocalInstance.XRRig.GetPosFromHeadPos(new UnityEngine.Vector3(viewport.Pos_x, viewport.Pos_y, viewport.Pos_z)) - 
                                    BIMManager.SceneOffSet + user.XRCam.transform.forward * 1f + user.XRCam.transform.right * 0.75f - user.XRCam.transform.up * 0.75f);
                            }
                        }
                    }
                }, prefab: _defaultButtonPrefab)
                    .Set("Icon", "Home")
                    .Bind("Text", globalPresenting.Select(a => a ? "Enter".Localize() : "Home".Localize()).ToReactiveProperty())
                    .Bind("Icon", globalPresenting.Select(a => a ? "EnterButton" : "Home").ToReactiveProperty());
                // Binds the lockout flag to Disable, so double clicks within the 0.225 s window
                // are ignored.
                homeButton.Bind("Disable", new UIBinding(tempHomeDisabled));

                // Uses robbyMode as the trigger's condition, with text that depends on whether the
                // user is in the welcome room.
                TooltipHoverTrigger.AttachHoverTipTrigger(homeButton.gameObject, robbyMode
                    , robbyMode.Select(a=> a ? "Go to Default View or Center" : "Return to Home").ToReactiveProperty());
            }

            if (_defaultHelp != null && _revitHelp != null)
            {
                // Polls the global OrbitMode setting and only calls SetActive when it changes;
                // exactly one of the two help objects is active afterwards.
                Observable.EveryUpdate()
                    .Select(_ => ReactiveStruct.GetGlobalValue<bool>("Settings", "OrbitMode"))
                    .DistinctUntilChanged()
                    .Subscribe(a =>
                    {
                        _defaultHelp.SetActive(!a);
                        _revitHelp.SetActive(a);
                    }).AddTo(this);
            }

            // Current tool as a string, polled from the tool manager each frame; this string is
            // what the radio buttons compare against.
            var currentTool = Observable.EveryUpdate()
                .Select(_ => toolManager.CurrentTool.ToString()).DistinctUntilChanged().ToReactiveProperty();

            // Parses the string back into UserToolType and pushes it into the tool manager when it
            // differs. A value written into currentTool from elsewhere thus reaches the manager,
            // while values that came from the manager cause no write.
            currentTool.DistinctUntilChanged().Where(a => !string.IsNullOrEmpty(a)).Select(a => (UserToolType)Enum.Parse(typeof(UserToolType), a)).Subscribe(a =>
            {
                if (toolManager.CurrentTool != a)
                    toolManager.CurrentTool = a;
            }).AddTo(this);

            if (_teleportButtonHolder != null && _teleportButtonHolder.activeSelf)
            {
                var uicTele = new UIContext(_teleportButtonHolder, true, true);
                var teleButton = uicTele.RadioButtonAsButton("Teleport".Localize(), new UIBinding(currentTool), UserToolType.Teleport.ToString(), prefab: _toolButtonPrefab)
                    .Set("Icon", "Teleport");
                // Keyboard Teleport is disabled while the HUD is mirrored; XR Teleport follows the
                // user's RxVRTeleportDisabled flag and explains it with the presentation text.
                if (!isXR)
                {
                    teleButton.Bind("Disable", new UIBinding(isHudMirrored));
                    TooltipHoverTrigger.AttachHoverTipTrigger(teleButton.gameObject, isHudMirrored, telDisableText);
                }
                else
                {
                    teleButton.Bind("Disable", user.RxVRTeleportDisabled);
                    TooltipHoverTrigger.AttachHoverTipTrigger(teleButton.gameObject, user.RxVRTeleportDisabled, telDisableTextCollab);
                }
            }

            if (_inspectButtonHolder != null && _inspectButtonHolder.activeSelf)
            {
                var uicInspect = new UIContext(_inspectButtonHolder, true, true);
                uicInspect.RadioButtonAsButton("Inspect".Localize(), new UIBinding(currentTool), UserToolType.Inspector.ToString(), prefab: _toolButtonPrefab)
                    .Set("Icon", "Inspector");
            }

            if (_toolsButtonHolder != null && _toolsButtonHolder.activeSelf)
            {
                ReactiveProperty<bool> toolDropDownActive = new ReactiveProperty<bool>(false);
                // The Tools button shows as selected while its drop-down is open or while a tool
                // other than Teleport, Inspector or None is active. For example, with SectionCut
                // active and the drop-down closed it stays selected.
                var showTools = currentTool.CombineLatest(toolDropDownActive, (tooltype, dropDownActive) =>
                {
                    if (!dropDownActive && (tooltype == "Teleport" || tooltype == "Inspector" || tooltype == "None"))
                        return false;

                    return true;
                }).ToReactiveProperty();

                var uicTools = new UIContext(_toolsButtonHolder, true, true);
                var toolButton = uicTools.Button("Tools".Localize(), () =>
                {
                    toolDropDownActive.Value = !toolDropDownActive.Value;
                }, prefab: _defaultButtonPrefab)
                    .Set("Icon", "Tools");
                toolButton.Bind("Selected", showTools);

                // Shows the active drop-down tool's icon on the Tools button; any other tool,
                // including Teleport and Inspector, falls back to the generic Tools icon.
                currentTool.DistinctUntilChanged().Subscribe(a =>
                {
                    if (a == UserToolType.AxisMeasurement.ToString())
                        toolButton.Set("Icon", "AxisMeasure");
                    else if (a == UserToolType.TwoPointsMeasurement.ToString())
                        toolButton.Set("Icon", "2PointsMeasure");
                    else if (a == UserToolType.Comment.ToString())
                        toolButton.Set("Icon", "Comment");
                    else if (a == UserToolType.FreeHandAnnotation.ToString())
                        toolButton.Set("Icon", "FreeHandAnnotation");
                    else if (a == UserToolType.ScreenShot.ToString())
                        toolButton.Set("Icon", "Screenshot");
                    else if (a == UserToolType.SunPlacement.ToString())
                        toolButton.Set("Icon", "SunPlacement");
                    else if (a == UserToolType.CreateAndPlace.ToString())
                        toolButton.Set("Icon", "CreateAndPlace");
                    else if (a == UserToolType.SectionCut.ToString())
                        toolButton.Set("Icon", "SectionCut");
                    else
                        toolButton.Set("Icon", "Tools");
                }).AddTo(this);

                // Drop-down behaviour is wired only for the local user's panel; otherwise the
                // drop-down is simply hidden.
                if (UserUIRoot.IsMine(transform))
                {
                    toolDropDownActive.DistinctUntilChanged().Subscribe(a =>
                    {
                        _toolDropDownHolder.gameObject.SetActive(a);
                        if (a)
                        {
                            if (!isXR)
                            {
                                // On keyboard, opening registers the drop-down as a new layer
                                // whose callback resets the flag. The Tools holder is added to the
                                // same layer.
                                VRUIDropdownManager.NewKBLayerObj(_toolDropDownHolder,
                                    () =>
                                    {
                                        toolDropDownActive.Value = false;
                                    });
                                VRUIDropdownManager.AddKBLayerObj(this._toolsButtonHolder, null);
                            }
                        }
                        else
                        {
                            // Closing on keyboard clears every stacked keyboard drop-down entry,
                            // not just this one.
                            if(!isXR)
                                VRUIDropdownManager.ClearAllStackKBDropDownInfo();
                        }
                    }).AddTo(this);

                    // Pairwise emits only from the second value on, so the initial tool does not
                    // close anything; any later tool change closes the drop-down.
                    currentTool.Pairwise().Subscribe(a =>
                    {
                        if(a.Previous != a.Current)
                            toolDropDownActive.Value = false;
                            
                    }).AddTo(this);

                    if (isXR)
                    {
                        // In XR the drop-down can be hidden by other code; resetting the flag
                        // keeps it in step. Otherwise the next press would only flip true to false
                        // and show nothing.
                        Observable.EveryUpdate().Select(_ => _toolDropDownHolder.activeSelf).Subscribe(a =>
                        {
                            if (!a)
                            {
                                if(toolDropDownActive.Value)
                                    toolDropDownActive.Value = false;
                            }

                        }).AddTo(this);
                    }
                }
                else
                {
                    _toolDropDownHolder.gameObject.SetActive(false);
                }
            }

            if (_configButtonHolder != null && _configButtonHolder.activeSelf)
            {
                // Open state of the Controls drop-down; it also drives the Controls button's
                // Selected look.
                ReactiveProperty<bool> configDropDownActive = new ReactiveProperty<bool>(false);

                var uicConfig = new UIContext(_configButtonHolder, true, true);
                var toolButton = uicConfig.Button("Controls".Localize(), () =>
                    {
                        configDropDownActive.Value = !configDropDownActive.Value;
                    }, prefab: _defaultButtonPrefab)
                    .Set("Icon", "Config")
                    .Bind("Selected", configDropDownActive);

                if (UserUIRoot.IsMine(transform))
                {
                    configDropDownActive.DistinctUntilChanged().Subscribe(a =>
                    {
                        _configDropDownHolder.gameObject.SetActive(a);
                        if (a)
                        {
                            if (!isXR)
                            {
                                VRUIDropdownManager.NewKBLayerObj(_configDropDownHolder,
                                    () =>
                                    {
                                        configDropDownActive.Value = false;
                                    });
                                VRUIDropdownManager.AddKBLayerObj(this._configButtonHolder, null);
                            }
                        }
                        else
                        {
                            if (!isXR)
                                VRUIDropdownManager.ClearAllStackKBDropDownInfo();
                        }
                    }).AddTo(this);

                    // WalkMode comes from the mode's own dictionary, but PointerMode is always
                    // read from KBUI.
                    var renderingMode = ReactiveStruct.GetGlobalDict("Session").GetValueAsObservable<float>("RenderingMode").ToReactiveProperty();
                    var isWalkMode = ReactiveStruct.GetGlobalDict(prefix).GetValueAsObservable<bool>("WalkMode").ToReactiveProperty();
                    var orbitMode = ReactiveStruct.GetGlobalDict("Settings").GetValueAsObservable<bool>("OrbitMode").ToReactiveProperty();
                    var pointerMode = ReactiveStruct.GetGlobalDict("KBUI").GetValueAsObservable<bool>("PointerMode").ToReactiveProperty();

                    // CombineLatest emits only after all four values have arrived. Pairwise then
                    // compares each combined snapshot with the previous one. A change in rendering
                    // or walk mode closes the drop-down; orbit and pointer changes do so only on
                    // keyboard.
                    renderingMode.CombineLatest(isWalkMode, (l, r) => { return new { renderMode = l, walkMode = r }; })
                        .CombineLatest(orbitMode, (l, r) => { return new { l.renderMode, l.walkMode, revitMode = r }; })
                        .CombineLatest(pointerMode, (l, r) => { return new { l.renderMode, l.walkMode, l.revitMode, pointerMode = r }; })
                        .Pairwise().Subscribe(a =>
                    {
                        // RenderingMode is a float and is compared with Equals on the boxed values
                        // of the anonymous type.
                        if (!a.Previous.renderMode.Equals(a.Current.renderMode)
                            || a.Previous.walkMode != a.Current.walkMode
                            || (!isXR && a.Previous.revitMode != a.Current.revitMode)
                            || (!isXR && a.Previous.pointerMode != a.Current.pointerMode))
                        {
                            configDropDownActive.Value = false;
                        }

                    }).AddTo(this);

                    if (isXR)
                    {
                        // Same XR resynchronisation as for the Tools drop-down: if the config
                        // drop-down is hidden externally, the flag is cleared.
                        Observable.EveryUpdate().Select(_ => _configDropDownHolder.activeSelf).Subscribe(a =>
                        {
                            if (!a)
                            {
                                if (configDropDownActive.Value)
                                    configDropDownActive.Value = false;
                            }

                        }).AddTo(this);
                    }
                }
                else
                {
                    _toolDropDownHolder.gameObject.SetActive(false);
                }
            }

            // Collab controls exist only when not running standalone; standalone hides the follow
            // container instead.
            if (!GlobalData.Options.IsStandalone)
            {
                if (_collabButtonHolder != null && _collabButtonHolder.activeSelf)
                {
                    // Defaults used on keyboard; in XR both are replaced below by per-frame
                    // streams of the local user's state.
                    ReactiveProperty<string> followId = new ReactiveProperty<string>("");
                    ReactiveProperty<bool> alreadyFollowing = new ReactiveProperty<bool>(false);

                    ReactiveProperty<bool> collabDropDownActive = new ReactiveProperty<bool>(false);
                    if (!isXR)
                    {
                        var uicCollab = new UIContext(_collabButtonHolder, true, true);
                        var collabButton = uicCollab.Button("Collab".Localize(), () =>
                            {
                                collabDropDownActive.Value = !collabDropDownActive.Value;
                            }, prefab: _defaultButtonPrefab)
                            .Set("Icon", "Audience")
                            .Bind("Selected", collabDropDownActive);
                    }

                    if (_collabButtonHolder2 != null)
                    {
                        // Never changed after creation, so the second collab button always shows
                        // as selected.
                        ReactiveProperty<bool> isGrey = new ReactiveProperty<bool>(true);
                        var uicCollab2 = new UIContext(_collabButtonHolder2, true, true);

                        if (!isXR)
                        {
                            uicCollab2.Button("Collab".Localize(), () =>
                            {
                                collabDropDownActive.Value = !collabDropDownActive.Value;
                            }, prefab: _collabButtonPrefab)
                                .Set("Icon", "Audience")
                                .Bind("Selected", isGrey);
                        }
                        else
                        {
                            // In XR the button leaves the current presentation if the user is in
                            // another one; otherwise it joins and clears pending invites.
                            var collabButton = uicCollab2.Button("Collab".Localize(), () =>
                            {
                                if (user.RxInOtherPresentation.Value)
                                    UIPresenterController.Instance.LeavePresentation();
                                else
                                {
                                    UIPresenterController.Instance.JoinPresentation();
                                    UIPresenterController.Instance.ClearInvites();
                                }
                            }, prefab: _collabButtonPrefab)
                                .Set("Icon", "Audience");
                            collabButton.Bind("Selected", isGrey);

                            var pres = Observable.EveryUpdate()
                                .Select(x => User.LocalInstance.PresenterID).DistinctUntilChanged().ToReactiveProperty();
                            followId = Observable.EveryUpdate()
                                .Select(x => User.LocalInstance.FollowingId).DistinctUntilChanged().ToReactiveProperty();

                            // True when the local user's presenter ID equals its following ID;
                            // with no presenter and no followee both are empty, so this is also
                            // true.
                            alreadyFollowing = pres.CombineLatest(followId, (l, r) => { return l == r; }).DistinctUntilChanged().ToReactiveProperty();
                            // Text is recomputed only when alreadyFollowing changes, reading
                            // PresenterID at that moment. No presenter gives an empty label,
                            // following gives Leave, being the presenter gives Presenting, and
                            // otherwise Join.
                            collabButton.Bind("Text", uicCollab2.Transform(alreadyFollowing, isFollowing =>
                                {
                                    if (User.LocalInstance.PresenterID == "")
                                        return "";
                                    else if (isFollowing)
                                    {
                                        if (User.LocalInstance.PresenterID == "")
                                            return "";

                                        return "Leave".Localize();
                                    }
                                    else if (User.LocalInstance.PresenterID == User.LocalInstance.UserId)
                                        return "Presenting".Localize();

                                    return "Join".Localize();
                                }));

                            // Icon uses the same cases: following with no presenter shows
                            // Presentation, following or being the presenter shows
                            // LeavePresentation, anything else JoinPresentation.
                            collabButton.Bind("Icon", alreadyFollowing.Select(a =>
                            {
                                if (a)
                                {
                                    return User.LocalInstance.PresenterID == "" ? "Presentation" : "LeavePresentation";
                                }
                                else if (User.LocalInstance.PresenterID == User.LocalInstance.UserId)
                                {
                                    return "LeavePresentation";
                                }

                                return "JoinPresentation";
                            }).ToReactiveProperty());
                            // Disabled while the local user is the one presenting.
                            collabButton.Bind("Disable", User.LocalInstance.RxPresenting);

                            // Follow container visibility tracks whether a presenter exists,
                            // polled per frame.
                            Observable.EveryUpdate()
                                .Select(_ => User.LocalInstance.PresenterID != "").DistinctUntilChanged().Subscribe(a =>
                            {
                                _followContainer.SetActive(a);
                            }).AddTo(this);
                        }
                    }

                    if (UserUIRoot.IsMine(transform))
                    {
                        // Same open and close handling as the other drop-downs; on keyboard the
                        // first collab holder is registered with the layer.
                        collabDropDownActive.DistinctUntilChanged().Subscribe(a =>
                        {
                            _collabDropDownHolder.gameObject.SetActive(a);
                            if (a)
                            {
                                if (!isXR)
                                {
                                    VRUIDropdownManager.NewKBLayerObj(_collabDropDownHolder,
                                        () =>
                                        {
                                            collabDropDownActive.Value = false;
                                        });
                                    VRUIDropdownManager.AddKBLayerObj(this._collabButtonHolder, null);
                                }
                            }
                            else
                            {
                                if (!isXR)
                                    VRUIDropdownManager.ClearAllStackKBDropDownInfo();
                            }
                        }).AddTo(this);

                        if (isXR)
                        {
                            Observable.EveryUpdate().Select(_ => _collabDropDownHolder.activeSelf).Subscribe(a =>
                            {
                                if (!a)
                                {
                                    if (collabDropDownActive.Value)
                                        collabDropDownActive.Value = false;
                                }

                            }).AddTo(this);
                        }
                    }
                    else
                    {
                        _toolDropDownHolder.gameObject.SetActive(false);
                    }

                }
            }
            else
            {
                _followContainer.SetActive(false);
            }

            if (_moreButtonHolder != null && _moreButtonHolder.activeSelf)
            {
                var uicMore = new UIContext(_moreButtonHolder, true, true);
                // More toggles the side panel for this mode's prefix, and its Selected look
                // follows that dictionary's ShowSidePanel value.
                var moreButton = uicMore.Button("More".Localize(), () =>
                    {
                        ToggleMore(prefix);
                    }, prefab: _defaultButtonPrefab);
                    moreButton.Set("Icon", "Menu");
                moreButton.Bind("Selected", ReactiveStruct.GetGlobalDict(prefix).GetValueAsObservable<bool>("ShowSidePanel").ToReactiveProperty());
            }
        }

        /// <summary>
        /// Keyboard always toggles ShowSidePanel; VR toggles only while the XR rig's
        /// _annotatingCanvasOut flag is false, otherwise the click does nothing.
        /// </summary>
        private void ToggleMore(string prefix)
        {
            if (prefix == "KBUI" || (prefix == "VRUI" && !User.LocalInstance.XRRig._annotatingCanvasOut))
            {
                ReactiveStruct.SetGlobalValue(prefix, "ShowSidePanel", !ReactiveStruct.GetGlobalValue<bool>(prefix, "ShowSidePanel"));
            }
        }

        /// <summary>
        /// Needs a sibling named UIHelpPanel under this panel's parent: Transform.Find returns null
        /// otherwise and reading gameObject throws. The help button stays non-interactable while
        /// the help panel is open.
        /// </summary>
        public void HelpButtonToggle()
        {
            var helpPanel = this.transform.parent.Find("UIHelpPanel").gameObject;
            helpPanel.SetActive(!helpPanel.activeSelf);
            this._helpButtonHolder.GetComponentInChildren<Button>().interactable = !helpPanel.activeSelf;
        }
      
        /// <summary>
        /// Always toggles the KBUI side panel, whatever mode this panel runs in.
        /// </summary>
        public void ToggleSidePanel()
        {
            ReactiveStruct.SetGlobalValue("KBUI", "ShowSidePanel", !ReactiveStruct.GetGlobalValue<bool>("KBUI", "ShowSidePanel"));
        }
    }
}
