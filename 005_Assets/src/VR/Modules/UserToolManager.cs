/*
 * Chooses which one of a user's tools is active, forwards pointer and touch presses to it, and
 * keeps the choice in step over the network. Start finds the pointer, indexes every child UserTool
 * by its type, and subscribes to the reactive current-tool property. Each change of that property
 * turns the previous tool off, force-releasing it if it was mid-press, and turns the new one on.
 * For the owning user, per-frame observers also switch the tool when the camera control, the
 * welcome-room state or the presentation state changes. Update routes presses and releases to the
 * current tool, and the network overrides send and apply the current tool value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanveVex;
using Mirror;
using UIFromCode;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using WelmeTor.BIM;
using WelmeTor.UnityApp.UI;

namespace WelmeTor.UnityApp
{
    public class UserToolManager : WelmeTor.UnityApp.Network.VRCNetBehaviour
    {
        /// <summary>
        /// Shared key for the tool value in both the initial network payload and the synced
        /// updates, so sender and receiver must use the same string.
        /// </summary>
        private static readonly string KEY_CURRRENT_TOOL = "Key_Current_Tool";
        public bool IsXR = false;

        public UserToolType CurrentTool {
            get => _rxCurrentToolType.Value;
            set => _rxCurrentToolType.Value = value;
        }

        /// <summary>
        /// Starts at None. Pairwise only emits once a second distinct value arrives, so the first
        /// switch, such as None to Teleport, is the first one the activation handler sees.
        /// </summary>
        private ReactiveProperty<UserToolType> _rxCurrentToolType = new ReactiveProperty<UserToolType>(UserToolType.None);
        public ReactiveProperty<UserToolType> RxCurrenToolType => _rxCurrentToolType;
        
        /// <summary>
        /// Inspector mirror of the active tool, written by the switch handler; the shown code never
        /// reads it back, so editing it does not change the tool.
        /// </summary>
        [SerializeField] private UserToolType _currentTool;
        /// <summary>
        /// Tool restored by ReturnToDefault and on leaving the welcome room. It follows the last
        /// Teleport or Inspector choice, but is pinned to Inspector while in another presentation.
        /// </summary>
        [SerializeField] private UserToolType _defaultTool;

        private Dictionary<UserToolType, UserTool> _userToolControllerMapping =
            new Dictionary<UserToolType, UserTool>();

        /// <summary>
        /// Read by ControllerEventsOnTriggerReleased to decide whether a release is forwarded;
        /// Start adds a false entry for every tool it indexes.
        /// </summary>
        private Dictionary<UserToolType, bool> _userToolPointerCapture =
            new Dictionary<UserToolType, bool>();


        [SerializeField] private UnityEngine.LayerMask _UILayerMask;
        public PointerManager Pointer;
        /// <summary>
        /// Set once more than one finger is down, past the first finger's Began phase; it blocks
        /// the single-touch release path until every finger has lifted.
        /// </summary>
        private bool multiTouch = false;

        /// <summary>
        /// Tool that got the last press, or null. It lets a release reach only the tool that saw
        /// the press, and lets a switch force-release that tool.
        /// </summary>
        private UserToolType? _pressingTool;
        private User _user;
        /// <summary>
        /// Tool to restore when desktop camera control leaves None.
        /// </summary>
        private UserToolType oldToolType;
        protected override void Start()
        {
            _user = GetComponentInParent<User>();
            IsXR = GetComponentInParent<XRUserRigController>() != null;
            if(IsXR) {
                // An inspector-assigned pointer wins. Otherwise XR searches under the rig and
                // desktop searches the parents.
                if (Pointer == null) {
                    Pointer = GetComponentInParent<XRUserRigController>().GetComponentInChildren<PointerManager>();
                }
            } else {
                if (Pointer == null) {
                    Pointer = GetComponentInParent<PointerManager>();
                }
            }

            // Includes inactive children. Dictionary.Add throws on a second tool reporting the
            // same type.
            foreach (var userTool in GetComponentsInChildren<UserTool>(true))
            {
                _userToolControllerMapping.Add(userTool.GetToolType(), userTool);
                _userToolPointerCapture.Add(userTool.GetToolType(), false);
            }

            _rxCurrentToolType
                .DistinctUntilChanged()
                .Pairwise()
                .Subscribe(toolType =>
                {
                    _currentTool = toolType.Current;
                    if (_userToolControllerMapping.TryGetValue(toolType.Previous, out var prev))
                    {
                        // Released before it is deactivated, so the tool is not left in a pressed
                        // state.
                        if (_pressingTool != null && _pressingTool == toolType.Previous)
                        {
                            prev.ForceRelease();

                        }
                        prev.gameObject.SetActive(false);
                    }

                    // A type with no mapped tool, such as None if none reports it, leaves every
                    // tool turned off.
                    if (!_userToolControllerMapping.TryGetValue(toolType.Current, out var curr)) return;
                    
                    if (toolType.Current == UserToolType.Teleport ||
                        toolType.Current == UserToolType.Inspector) {
                        if (User.LocalInstance.RxInOtherPresentation.Value) {
                            _defaultTool = UserToolType.Inspector;
                        } else {
                            _defaultTool = toolType.Current;
                        }
                    }

                    curr.gameObject.SetActive(true);
                })
                .AddTo(this);

            // Every value this emits, true or false, resets the default to Inspector.
            User.LocalInstance.RxInOtherPresentation.Subscribe(_ => {
                _defaultTool = UserToolType.Inspector;
            }).AddTo(this);

            // Set appropriate tool at login time. 
            if (IsMine()) {
                CurrentTool = UserToolType.Teleport;
                if (! IsXR) {
                    // Desktop only: polls the camera control type each frame. For example, with
                    // Inspector active and control going to None, the tool becomes None and
                    // oldToolType keeps Inspector. When control leaves None, Inspector returns, or
                    // Teleport if in the welcome room.
                    Observable.EveryUpdate().Select(x => DesktopCameraController.Instance.ControlType).DistinctUntilChanged().Pairwise().Subscribe(x => {
                        if (x.Current == CameraControlType.None) {
                            oldToolType = CurrentTool; 
                            CurrentTool = UserToolType.None;
                        } else if (x.Previous == CameraControlType.None) {
                            CurrentTool = User.LocalInstance.InWelcomeRoom ? UserToolType.Teleport : oldToolType;
                        }
                    }).AddTo(this);
                } else {
                    // XR, switch from teleport to inspect when visit presentation
                    Observable.EveryUpdate().Select(x => User.LocalInstance.RxInOtherPresentation.Value).DistinctUntilChanged().Subscribe(x => {
                            // Only entering a presentation acts, and only Teleport is swapped; any
                            // other tool stays.
                            if (x) {
                                if (CurrentTool == UserToolType.Teleport) {
                                    CurrentTool = UserToolType.Inspector;
                                }
                            }
                        })
                        .AddTo(this);
                     // XR, diable teleport when vr teleport is clicked
                    User.LocalInstance.RxVRTeleportDisabled.Where(_ =>
                        User.LocalInstance.KBToolManager.CurrentTool == UserToolType.Teleport).Subscribe(a => {
                        // The Where filter passes values only while the local KBToolManager holds
                        // Teleport. A true value then swaps this manager from Teleport to
                        // Inspector.
                        if (a) {
                            if(CurrentTool == UserToolType.Teleport)
                            CurrentTool = UserToolType.Inspector;
                        }
                    }).AddTo(this);
                }

                // DistinctUntilChanged passes the first polled value, so this also runs on the
                // first frame and may replace the Teleport set just above.
                Observable.EveryUpdate().Select(x => User.LocalInstance.InWelcomeRoom).DistinctUntilChanged().Subscribe(x => {
                    if (x) {
                        if (!User.LocalInstance.RxInOtherPresentation.Value) {

                            if (!IsXR) {
                                CurrentTool = UserToolType.Teleport;
                            } else
                            {
                                // XR user in the welcome room who is presenting and not following
                                // gets Inspector; otherwise Teleport.
                                if (!User.LocalInstance.RxFollowingVR.Value && User.LocalInstance.RxPresenting.Value)
                                {
                                    CurrentTool = UserToolType.Inspector;
                                }
                                else
                                {
                                    CurrentTool = UserToolType.Teleport;
                                }
                            }
                        } else {
                            CurrentTool = UserToolType.Inspector;
                        }
                    } else {
                        // Outside the welcome room the remembered default is restored.
                        CurrentTool = _defaultTool;
                    }
                }).AddTo(this);

                

            }
            base.Start();
        }

        void Update() {
            // Only the owning instance reads local input.
            if (!IsMine()) return;

            if (Input.touches.Length > 1 && Input.touches[0].phase != TouchPhase.Began)
            {
                multiTouch = true;
            }
            
            if (Input.touches.Length == 0)
            {
                multiTouch = false; 
            }

            // A press is the tool button going down, or, off XR, one fresh touch that is not on a
            // canvas.
            if(Pointer.GetButtonDown(CaptureType.Tool) || (!IsXR && Input.touches.Length == 1 && Input.touches[0].phase == TouchPhase.Began && !Pointer.OnCanvas(true)))
            {
                if (_userToolControllerMapping.TryGetValue(CurrentTool, out var userTool))
                {
                    _pressingTool = CurrentTool;
                    // The flag is true when the input came with touches.
                    userTool.ButtonPressed(Input.touches.Length != 0);
                }
            }

            if(Pointer.GetButtonUp(CaptureType.Tool) || (!IsXR && Input.touches.Length != 0 && Input.touches[0].phase == TouchPhase.Ended && !multiTouch))
            {
                if (_userToolControllerMapping.TryGetValue(CurrentTool, out var userTool))
                {
                    // Forwarded only when the press went to this same tool. _pressingTool is then
                    // cleared even if no tool is mapped.
                    if(_pressingTool != null && _pressingTool == CurrentTool)
                        userTool.ButtonReleased(Input.touches.Length != 0, !IsXR && DesktopUser.Instance.CursorLocked);
                }

                _pressingTool = null;
            }
            
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                ReturnToDefault();
            }
        }

        public User GetUser()
        {
            return _user;
        }


        public void ReturnToDefault()
        {
            // Skipped while UIHubDocumentEditor.KBVersion.Vis is true.
            if (!UIHubDocumentEditor.KBVersion.Vis)
            {
                _rxCurrentToolType.Value = _defaultTool;
            }
        }

        public bool RendererVisible()
        {
            // Hidden for ScreenShot, for FreeHandAnnotation unless DrawProjected is on, and while
            // an XR user is flying.
            return CurrentTool != UserToolType.ScreenShot
                   && (CurrentTool != UserToolType.FreeHandAnnotation || GetToolOption<bool>("DrawProjected"))
                   && ! (IsXR && _user.XRRig.IsFlying);
        }

        public UserTool GetTool(UserToolType type)
        {
            if (_userToolControllerMapping.TryGetValue(type, out var tool))
            {
                return tool;
            }

            return null;
        }

        public T GetToolOption<T>(string optionName)
        {
            // Options come from the VRUI or KBUI global dictionary by mode. Any exception is
            // logged and yields default(T), so a missing bool option reads as false.
            string dictKey = IsXR ? "VRUI" : "KBUI";
            try
            {
                return ReactiveStruct.GetGlobalDict(dictKey).GetValue<T>(optionName);
            }
            catch (Exception e)
            {
                Debug.Log($"Error obtaining option {dictKey}/{optionName} {e.Message}");
            }

            return default(T);
        }

        public LayerMask GetCurrentToolMask() {
            if (_userToolControllerMapping.TryGetValue(CurrentTool, out var tool)) {
                return tool.GetEffectiveLayer();
            }

            // An empty mask (no layers) when the current tool has no mapping.
            return 0;
        }

        public LayerMask GetUIMask()
        {
            return _UILayerMask;
        }

        private void ControllerEventsOnGripClicked()
        {
            if (!_user.IsMine()) return;
            ReturnToDefault();
        }

        private void ControllerEventsOnTriggerPressed()
        {
            // Unlike Update, this path ignores presses over a canvas and does not set
            // _pressingTool.
            if (!_user.IsMine() || Pointer.OnCanvas()) return;
            Debug.Log("[VRCTool] Trigger pressed");
            if (_userToolControllerMapping.TryGetValue(CurrentTool, out var userTool))
            {
                Debug.Log($"[VRCTool] {(IsXR ? " xr ":" desktop ")}{CurrentTool.ToString()} pressed");
                userTool.ButtonPressed();
            }
        }

        private void ControllerEventsOnTriggerReleased()
        {
            if (!_user.IsMine() || Pointer.OnCanvas()) return;
            Debug.Log("[VRCTool] Trigger released");
            if (_userToolControllerMapping.TryGetValue(CurrentTool, out var userTool))
            {
                // Start fills both dictionaries with the same keys, so this lookup matches the
                // TryGetValue hit above.
                if (_userToolPointerCapture[CurrentTool])
                {
                    Debug.Log($"[VRCTool] {(IsXR ? " xr ":" desktop ")}{CurrentTool.ToString()} released");
                    userTool.ButtonReleased();
                }
            }
        }

        public override void OnRemoteReceiveUpdate(Dictionary<string, byte[]> receivedData)
        {
            base.OnRemoteReceiveUpdate(receivedData);
            if (receivedData.TryGetValue(KEY_CURRRENT_TOOL, out var bytes))
            {
                // Setting the property runs the same activation handler on the remote copy.
                CurrentTool = Deserialize<UserToolType>(bytes);
            }
        }

        public override Dictionary<string, byte[]> GetNetInitData()
        {
            return new Dictionary<string, byte[]>()
            {
                {KEY_CURRRENT_TOOL, Serialize(CurrentTool)}
            };
        }

        public override void OnStartAuthority()
        {
            base.OnStartAuthority();
            // ReactiveProperty emits its current value on subscribe, so the tool is synced at once
            // and then on each distinct change.
            AddSub(_rxCurrentToolType.DistinctUntilChanged().Subscribe(a => SyncValue<UserToolType>(KEY_CURRRENT_TOOL, a)));
        }
        
    }
}
