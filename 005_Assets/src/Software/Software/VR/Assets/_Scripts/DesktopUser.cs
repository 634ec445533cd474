/*
 * Turns keyboard input from the local desktop user into changes of tool, rendering mode, camera
 * mode and UI visibility, and keeps a few shared UI flags consistent. Awake keeps only one live
 * instance, on the locally owned User. It then subscribes to reactive sources that rewrite the
 * global "KBUI" values TeleportTarget and PointerMode, and ties every subscription to this
 * component's lifetime. Update reads keys each frame, but while any input field holds focus it
 * ignores every shortcut except Z. Number keys go through CheckAlphaKey, and function keys through
 * CheckFKey or DisabledShortcutKey, depending on standalone mode and connection state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Object = UnityEngine.Object;


namespace WelmeTor.UnityApp
{
    public class DesktopUser : MonoBehaviour
    {
        /// <summary>
        /// Set only by the first local instance that passes all the checks in Awake.
        /// </summary>
        public static DesktopUser Instance;

        /// <summary>
        /// Focused input fields. While the list is non-empty, Texting is true and Update skips the
        /// shortcuts, so typing doesn't trigger them.
        /// </summary>
        public List<RectTransform> CurrentFocuses = new List<RectTransform>();


        #region Shortcut handling
        /// <summary>
        /// Function keys mapped to tools. CheckFKey reads them on key release, and
        /// DisabledShortcutKey only shows its message for keys present here.
        /// </summary>
        private readonly Dictionary<KeyCode, UserToolType> FkeyMap = new Dictionary<KeyCode, UserToolType>
        {

            {KeyCode.F1, UserToolType.Inspector},
            {KeyCode.F2, UserToolType.Teleport},
            {KeyCode.F3, UserToolType.AxisMeasurement},
            {KeyCode.F4, UserToolType.TwoPointsMeasurement},
            {KeyCode.F5, UserToolType.FreeHandAnnotation},
            {KeyCode.F6, UserToolType.Comment},
            {KeyCode.F7, UserToolType.ScreenShot},
            {KeyCode.F8, UserToolType.SunPlacement},
            {KeyCode.F9, UserToolType.CreateAndPlace},
            {KeyCode.F10, UserToolType.SectionCut},
        };

        /// <summary>
        /// Alpha1 to Alpha4 select a rendering mode, which is stored as a float in the global
        /// "Session" dictionary under "RenderingMode".
        /// </summary>
        private readonly Dictionary<KeyCode, WelmeTorRenderControl.RenderingMode> RenderModeShortCut = new Dictionary<KeyCode, WelmeTorRenderControl.RenderingMode>
        {
            {KeyCode.Alpha1, WelmeTorRenderControl.RenderingMode.Normal},
            {KeyCode.Alpha2, WelmeTorRenderControl.RenderingMode.SketchMode},
            {KeyCode.Alpha3, WelmeTorRenderControl.RenderingMode.XRay},
            {KeyCode.Alpha4, WelmeTorRenderControl.RenderingMode.HighQuality}
        };


        /// <summary>
        /// Filled in Awake with one entry per rendering mode: true for XRay and SketchMode, false
        /// for every other mode.
        /// </summary>
        public Dictionary<WelmeTorRenderControl.RenderingMode, bool> savedShadedModeSettings = new Dictionary<WelmeTorRenderControl.RenderingMode, bool>();


        /// <summary>
        /// Alpha5 to Alpha7 choose a camera mode. CheckAlphaKey compares these strings to pick the
        /// camera control type.
        /// </summary>
        private readonly Dictionary<KeyCode, string> CamModeShortCut = new Dictionary<KeyCode, string>
        {
            {KeyCode.Alpha5, "FLY_MODE"},
            {KeyCode.Alpha6, "ORBIT_MODE"},
            {KeyCode.Alpha7, "MIRROR_MODE"}
        };
        #endregion





        /// <summary>
        /// True whenever the cursor sprite shows anything other than the normal cursor.
        /// </summary>
        public bool CursorLocked => UI.CursorSpriteManager.Instance.currentSpriteMode != UI.CURSORSPRITE.NORMAL;
        public bool Texting => CurrentFocuses.Count > 0;

        /// <summary>
        /// Camera, tool manager and pointer are all read through the owning User found in Awake, so
        /// they are only valid after Awake succeeds.
        /// </summary>
        public Camera Cam => _user.KBCam;

        public UserToolManager ToolManager => _user.KBToolManager;

        public PointerManager Pointer => _user.KBToolManager.Pointer;

        public UI.UserUIRoot DesktopUI => _uiForDesktopUser;


        [SerializeField] private UI.UserUIRoot _uiForDesktopUser;
        private User _user;
        /// <summary>
        /// Three guards run in order. With no User among the parents, the whole object is removed.
        /// On a remote user, only this component is removed. A second local instance removes its
        /// object. Only after all three is Instance assigned and the subscriptions made.
        /// </summary>
        private void Awake()
        {
            if (GetComponentInParent<User>() == null)
            {
                Debug.LogWarning("[VRC Desktop User] User not found in parent");
                Destroy(gameObject);
                return;
            }
            _user = GetComponentInParent<User>();

            if (!_user.IsMine())
            {
                Debug.LogWarning("[VRC Desktop User] This is on remote");
                Destroy(this);
                return;
            }

            if (Instance != null)
            {
                Debug.LogWarning("[VRC Desktop User] Duplicated Desktop user instance found");
                Destroy(gameObject);
                return;
            }
            Instance = this;

            // The desktop UI starts active. From here on its visibility is handled through the
            // CanvasGroup, not by deactivating the object.
            if (_uiForDesktopUser != null) _uiForDesktopUser.gameObject.SetActive(true);

            // A visibility change fades, enables and unblocks the whole canvas at once. With no
            // desktop UI assigned, the cave camera UI holder is driven instead; with neither
            // present, nothing happens.
            _desktopUIVisRP.DistinctUntilChanged().Subscribe(a =>
            {
                if (_uiForDesktopUser != null)
                {
                    _uiForDesktopUser.GetComponent<CanvasGroup>().alpha = a ? 1 : 0;
                    _uiForDesktopUser.GetComponent<CanvasGroup>().interactable = a;
                    _uiForDesktopUser.GetComponent<CanvasGroup>().blocksRaycasts = a;
                }
                else if(CaveCameraController.CaveCams != null)
                {
                    CaveCameraController.CaveCams.UIHolder.GetComponent<CanvasGroup>().alpha = a ? 1 : 0;
                    CaveCameraController.CaveCams.UIHolder.GetComponent<CanvasGroup>().interactable = a;
                    CaveCameraController.CaveCams.UIHolder.GetComponent<CanvasGroup>().blocksRaycasts = a;
                }
            }).AddTo(this);

            // Any change of walk mode sends teleport targeting back to the desktop.
            ReactiveStruct.GetGlobalDict("KBUI").GetValueAsObservable<bool>("WalkMode").DistinctUntilChanged().Subscribe(_ =>
            {                
                ReactiveStruct.SetGlobalValue("KBUI", "TeleportTarget", "Desktop");

            }).AddTo(this);

            // While the teleport tool is active, losing the XR presence resets the teleport target
            // to the desktop.
            User.LocalInstance.RxXRUserPresence.Where(_ => User.LocalInstance.KBToolManager.CurrentTool == UserToolType.Teleport).Subscribe(a =>
            {
                if (!a)
                {
                    ReactiveStruct.SetGlobalValue("KBUI", "TeleportTarget", "Desktop");
                }

            }).AddTo(this);

            // Polled every frame, but only while the teleport tool is active. Entering the welcome
            // room (a change to true) resets the target to the desktop.
            Observable.EveryUpdate().Where(_ => User.LocalInstance.KBToolManager.CurrentTool == UserToolType.Teleport).Select(_ => User.LocalInstance.InWelcomeRoom).DistinctUntilChanged().Subscribe(a =>
            {
                if (a)
                {
                    ReactiveStruct.SetGlobalValue("KBUI", "TeleportTarget", "Desktop");
                }

            }).AddTo(this);

            // Teleport targets XR only when the camera follows a non-null transform that belongs
            // to the local User and is not the third-person orbit target. Any other follow target,
            // including null, means Desktop.
            Observable.EveryUpdate().Where(_ => User.LocalInstance.KBToolManager.CurrentTool == UserToolType.Teleport).Select(_ => DesktopCameraController.Instance.CurrentFollowTarget).DistinctUntilChanged().Subscribe(a =>
            {
                if (a != User.LocalInstance.ThirdPersonAvatar.orbitTarget && a != null && a.GetComponentInParent<User>() == User.LocalInstance)
                {

                    ReactiveStruct.SetGlobalValue("KBUI", "TeleportTarget", "XR");

                }
                else
                {
                    ReactiveStruct.SetGlobalValue("KBUI", "TeleportTarget", "Desktop");
                }

            }).AddTo(this);

            // Joining another presentation forces pointer mode on; a false value leaves pointer
            // mode as it is.
            User.LocalInstance.RxInOtherPresentation.Subscribe(a =>
            {
                if (a)
                {
                    ReactiveStruct.SetGlobalValue("KBUI", "PointerMode", true);
                }

            }).AddTo(this);

            // The same rule applies while presenting: true forces pointer mode on, and false
            // changes nothing.
            User.LocalInstance.RxPresenting.Subscribe(a =>
            {
                if (a)
                {
                    ReactiveStruct.SetGlobalValue("KBUI", "PointerMode", true);
                }

            }).AddTo(this);

            // Enum.GetValues covers every rendering mode, so the dictionary gets an entry for each
            // one.
            foreach (WelmeTorRenderControl.RenderingMode mode in Enum.GetValues(typeof(WelmeTorRenderControl.RenderingMode)))
            {
                savedShadedModeSettings[mode] = mode == WelmeTorRenderControl.RenderingMode.XRay || mode == WelmeTorRenderControl.RenderingMode.SketchMode;
            }
        }

        private void Update()
        {
            // Shortcuts run only when no input field is focused.
            if (!Texting)
            {
                // Plain Z toggles the desktop UI. Z with LeftControl is left to the undo check
                // below.
                if (Input.GetKeyDown(KeyCode.Z) && !Input.GetKey(KeyCode.LeftControl))
                {
                    _desktopUIVisRP.Value = !_desktopUIVisRP.Value;
                }

                if (Input.GetKeyDown(KeyCode.Space))
                {
                    // Space can always leave walk mode, but it can enter walk mode only outside
                    // the welcome room and when the cursor is not in orbiting mode. Before
                    // toggling, the camera drops its target, returns to free control and stops
                    // following anyone.
                    if (ReactiveStruct.GetGlobalValue<bool>("KBUI", "WalkMode") || (!_user.InWelcomeRoom && UI.CursorSpriteManager.Instance.currentSpriteMode != UI.CURSORSPRITE.ORBITING))
                    {                                                
                        DesktopCameraController.Instance.SetTransformTarget(null);
                        DesktopCameraController.Instance.ChangeControlType(CameraControlType.Free);
                        User.LocalInstance.FollowingId = "";
                        ReactiveStruct.SetGlobalValue("KBUI", "WalkMode", !ReactiveStruct.GetGlobalValue<bool>("KBUI", "WalkMode"));
                       
                    }
                }

                // Alpha keys act on release, and each key is looked up in both the render-mode map
                // and the camera-mode map.
                CheckAlphaKey(KeyCode.Alpha1);
                CheckAlphaKey(KeyCode.Alpha2);
                CheckAlphaKey(KeyCode.Alpha3);
                CheckAlphaKey(KeyCode.Alpha4);
                CheckAlphaKey(KeyCode.Alpha5);
                CheckAlphaKey(KeyCode.Alpha6);
                CheckAlphaKey(KeyCode.Alpha7);

                if (UnityEngine.SystemInfo.supportsRayTracing) CheckAlphaKey(KeyCode.Alpha8);

                CheckFKey(KeyCode.F1);
                CheckFKey(KeyCode.F2);
                CheckFKey(KeyCode.F3);
                CheckFKey(KeyCode.F4);
                CheckFKey(KeyCode.F5);
                // Outside standalone mode, F6 and F7 depend on the issue-manager connection, while
                // F9 is always available. In standalone mode, all three only show a message.
                if (!GlobalData.Options.IsStandalone)
                {
                    if (!HttpClientHub.Instance.RXFailedToConnect.Value)
                    {
                        CheckFKey(KeyCode.F6);
                        CheckFKey(KeyCode.F7);
                    }
                    else
                    {
                        DisabledShortcutKey(KeyCode.F6, "This tool is disabled because you were unable to connect to issue manager");
                        DisabledShortcutKey(KeyCode.F7, "This tool is disabled because you were unable to connect to issue manager");
                    }
                    CheckFKey(KeyCode.F9);
                }
                else
                {
                    DisabledShortcutKey(KeyCode.F6, "This tool is included in\nWelmeTor LITE");
                    DisabledShortcutKey(KeyCode.F7, "This tool is included in\nWelmeTor LITE");
                    DisabledShortcutKey(KeyCode.F9, "This tool is included in\nWelmeTor LITE");
                }
                // F8 and F10 are checked in every mode.
                CheckFKey(KeyCode.F8);
                CheckFKey(KeyCode.F10);

                // P flips the global pointer mode.
                if (Input.GetKeyDown(KeyCode.P))
                {
                    ReactiveStruct.SetGlobalValue("KBUI", "PointerMode", !ReactiveStruct.GetGlobalValue<bool>("KBUI", "PointerMode"));
                }

                if (Input.GetKeyDown(KeyCode.Z) && Input.GetKey(KeyCode.LeftControl))
                {
                    Debug.Log("ctrl z");
                    UGCManager.Instance.Undo();
                }

                if (Input.GetKeyDown(KeyCode.Y) && Input.GetKey(KeyCode.LeftControl))
                {
                    Debug.Log("ctrl y");
                    UGCManager.Instance.Redo();
                }

                // Delete needs a selected content id and a non-standalone build. An open document
                // editor is reset before the selected item is removed.
                if (Input.GetKeyDown(KeyCode.Delete) && User.LocalInstance.RxSelectedUGCGuid.Value != "" && !GlobalData.Options.IsStandalone)
                {
                    Debug.Log("delete");
                    if (UI.UIHubDocumentEditor.KBVersion.Vis)
                        UI.UIHubDocumentEditor.KBVersion.Reset();

                    UGCManager.Instance.Remove(User.LocalInstance.RxSelectedUGCGuid.Value);
                }
            }
            else
            {

                // While typing, Z can only bring the UI back, never hide it.
                if (Input.GetKeyDown(KeyCode.Z) && !Input.GetKey(KeyCode.LeftControl))
                {
                    _desktopUIVisRP.Value = true;
                }

            }
        }

        /// <summary>
        /// Runs on key release. For camera keys it first turns off third person and walk mode.
        /// Orbit and mirror then need a followable transform; with none, the camera keeps its
        /// current control type.
        /// </summary>
        void CheckAlphaKey(KeyCode key)
        {
            if (Input.GetKeyUp(key))
            {
                if (RenderModeShortCut.ContainsKey(key))
                {
                    ReactiveStruct.SetGlobalValue("Session", "RenderingMode", (float)RenderModeShortCut[key]);
                }
                if (CamModeShortCut.ContainsKey(key))
                {
                    DesktopCameraController.Instance.DisableThirdPerson();
                    var Type = CamModeShortCut[key];
                    ReactiveStruct.SetGlobalValue("KBUI", "WalkMode", false);
                    if (Type == "FLY_MODE")
                    {
                        DesktopCameraController.Instance.SetTransformTarget(null);
                        DesktopCameraController.Instance.ChangeControlType(CameraControlType.Free);
                    }
                    else if (Type == "ORBIT_MODE")
                    {
                        var visibleUser = User.GetFirstFollowableTransform();
                        if (visibleUser != null)
                        {
                            DesktopCameraController.Instance.SetTransformTarget(visibleUser);
                            DesktopCameraController.Instance.ChangeControlType(CameraControlType.Orbit);
                        }
                    }
                    else if (Type == "MIRROR_MODE")
                    {
                        var visibleUser = User.GetFirstFollowableTransform();
                        if (visibleUser != null)
                        {
                            DesktopCameraController.Instance.SetTransformTarget(visibleUser);
                            DesktopCameraController.Instance.ChangeControlType(CameraControlType.Fix);
                        }
                    }
                }
            }
        }

        void CheckFKey(KeyCode key)
        {
            // Acts on release and only for keys in FkeyMap, setting the owner's current tool.
            if (Input.GetKeyUp(key)) if (FkeyMap.ContainsKey(key))
                    _user.KBToolManager.CurrentTool = FkeyMap[key];
        }

        /// <summary>
        /// On release of a mapped F key, shows Message for 3 seconds in the desktop dialogue, but
        /// only if that dialogue exists.
        /// </summary>
        void DisabledShortcutKey(KeyCode key, string Message)
        {
            if (Input.GetKeyUp(key))
                if (FkeyMap.ContainsKey(key) && DialogueController.KBInstance)
                    DialogueController.KBInstance.CallDialogue(Message, 3);
        }

        /// <summary>
        /// The bounds are inclusive: on a 1920x1080 window, x = 1920 counts as inside, while x =
        /// 1920.5 or x = -1 is outside.
        /// </summary>
        public Boolean IsMouseOverGameWindow
        {
            get
            {
                return !(0 > Input.mousePosition.x || 0 > Input.mousePosition.y || Screen.width<Input.mousePosition.x || Screen.height < Input.mousePosition.y);
            }
        }


        ///////////////////////////// DESKTOP UI ////////////////////////////////

        //Open desktop ui flag
        private ReactiveProperty<bool> _desktopUIVisRP = new ReactiveProperty<bool>(true); //Desktop ui visibility

        /// <summary>
        /// Mirrors the application focus state through OnApplicationFocus, and starts as true.
        /// </summary>
        public bool _isFocused = true; // is focused var for VRC

        void OnApplicationFocus(bool hasFocus)
        {
            _isFocused = hasFocus;
        }
    }
}
