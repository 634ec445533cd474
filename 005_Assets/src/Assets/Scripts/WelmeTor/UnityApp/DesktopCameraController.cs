/*
 * Moves the local desktop user's camera each frame in one of four modes: Free flying with keys,
 * mouse and zoom; Orbit around a followed transform or a clicked point; Panning, which drags the
 * view across a plane; and Fix, which copies a target transform. Update runs a fixed pipeline:
 * read input, pick the mode from button transitions, run one-time setup when the mode changed,
 * compute a target position and rotation for that mode, then ease the real camera toward that
 * target through smoothers. While the user presents, the settled pose is written to shared session
 * properties and the XR rig is teleported to match. Public methods let other code reset the pose,
 * start or stop third-person and VR following, or replace the whole pipeline through
 * UpdateOverride.
 */
using System;
using SpaceNavigatorDriver;
using System.Collections.Generic;
using Mirror;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using WelmeTor.UnityApp.UI;
using static RenderTools;

namespace WelmeTor.UnityApp
{  
    /// <summary>
    /// A single instance survives Awake and is published through Instance. Every mode handler
    /// writes only _targetPosition and _targetRotation, and SmoothUpdate eases Cam toward them each
    /// frame.
    /// </summary>
    public class DesktopCameraController : MonoBehaviour
    {
        /*
         Explaination of the CameraControlType states
         Fix -> it acts as a point of anchor that gets set by a cameraviewpoint object
         Free -> basic controller, symilar how you would move in blender by default. WSADQEs speed can be adjusted, and point of orbit is the center of screen
         Orbit -> a more restrictive version of Free, at the minimum you can select what will the camera's orbit point with left click, then middle or right click then orbit around that point.
        Panning -> a variation of Fix where the users sets a point of rotation to rotate around
         */

        public static DesktopCameraController Instance;
        /// <summary>
        /// Camera this controller moves. OnEnable and OnDisable toggle its enabled flag, and Awake
        /// keeps its far clip plane in step with the ViewDistance setting.
        /// </summary>
        public Camera Cam;

        #region private fields
        /// <summary>
        /// These three properties are resolved on every access rather than cached, so they always
        /// reflect the current static instances.
        /// </summary>
        private User _user => User.LocalInstance;
        private DesktopUser _desktopUser => DesktopUser.Instance;
        private PointerManager _pointer => _desktopUser.Pointer;

        /// <summary>
        /// Awake replaces this initial property with one driven by a per-frame observable, so
        /// subscribers must attach after Awake.
        /// </summary>
        public ReactiveProperty<bool> RxFollowMode = new ReactiveProperty<bool>();

        #region Free walking fields

        [SerializeField]
        private float
            _freeHorizontalRotSpeed = 100f; //value is also mutiplied with Time.deltaTime, so its a delta of change. 

        [SerializeField] private float _freeVerticalRotSpeed = 70f;
        /// <summary>
        /// Pitch limits in degrees. Every pitch accumulator is passed through ClampYAngle with
        /// these bounds so the view can't flip over the top.
        /// </summary>
        [SerializeField] private float _maxVerticalAngle = 75f;
        [SerializeField] private float _minVerticalAngle = -75f;
        /// <summary>
        /// Base Free-mode speed in units per second. HandleFree multiplies it by 1.6 outside the
        /// welcome room and by _runMultiplier while LeftShift is held, e.g. 2 * 1.6 * 2 = 6.4 when
        /// running outside.
        /// </summary>
        private float _freeMoveSpeed = 2f;
        /// <summary>
        /// Overwritten with Time.fixedDeltaTime at the start of every Update, so the initializer
        /// has no lasting effect.
        /// </summary>
        private float _fixedUpdateSpeed = 0.02f;
        /// <summary>
        /// Units per second added to _currentSpeed each second a movement key is held, so a 2
        /// units/s cap is reached after 0.2 s.
        /// </summary>
        private float _acceleration = 10f;
        private float _runMultiplier = 2f;

        /// <summary>
        /// Scales arrow-key look. In Free mode it gives 1/3 * 100 ≈ 33 degrees per second of yaw,
        /// and Orbit mode multiplies that by a further 1.5.
        /// </summary>
        public float lookaroundspeed = 1f / 3f;

        #endregion

        #region Orbit state fields

        /// <summary>
        /// Orbit distance shrinks by wheel axis * this * deltaTime. A wheel step of 0.1 at 60 fps
        /// removes about 1.67 units in one frame before the distance is clamped.
        /// </summary>
        [SerializeField]
        private float _orbitZoomSpeed = 1000f;

        /// <summary>
        /// Degrees per unit of mouse axis, scaled by a fixed 0.016 factor, while dragging in Orbit
        /// mode. Free mode also uses these values for two-finger touch rotation.
        /// </summary>
        [SerializeField] private float _orbitHorizontalRotSpeed = 360f;
        [SerializeField] private float _orbitVerticalRotSpeed = 180f;

        /// <summary>the maximum distance of a target, if making the camera extend more will result in the orbiting target not to be centered</summary>
        [SerializeField] private float _maxOrbitDistance = 10f;
        /// <summary>keep the camera away from objects a bit, cause major clipping with a large near clip</summary>
        private float _orbitMargin = 0.06f;

        /// <summary>
        /// Smooths the orbit distance around a transform target. HandleOrbit resets it when
        /// orbiting starts, and uses its output to speed up position smoothing once clipping has
        /// collapsed the distance.
        /// </summary>
        private RenderTools.ValueSmoother _orbitalDistanceSmoother =
            new RenderTools.ValueSmoother(0.5f, 1f, 0.004f, 2);

        private RenderTools.ValueSmoother _orbitSmoother;

        #endregion

        #region Smooth Values (position and rotation)

        /// <summary>
        /// The live smoothing time that SmoothUpdate passes to the position smoother. Mode handlers
        /// and InitControlType overwrite it, so a value set in one mode lasts only until another
        /// handler runs.
        /// </summary>
        [Header("Smooth")] [SerializeField] private float
            _posSmoothTime =
                0.2f; //basically how fast each movement will be, illustrated as velocity divded by distance, which mean smooth doesn't depend on a distance, so keep it fairly low and doesn't slow down overtime
        [SerializeField] private float _rotSmoothTime = 0.2f;

        /// <summary>
        /// Assigned together with the other smooth times whenever a mode changes its
        /// responsiveness.
        /// </summary>
        private float _YSmoothTime = 0.5f; //bonus for the rotations

        /// <summary>
        /// Defaults restored by HandleFree every frame and by HandleOrbit whenever no drag is in
        /// progress.
        /// </summary>
        [SerializeField] private float
            _defaultPosSmoothTime = 0.3f;

        [SerializeField] private float _defaultRotSmoothTime = 0.25f;
        private float _defaultYSmoothTime = 1f;

        /// <summary>
        /// Shorter smoothing times used while the right button is held in Orbit mode, so the
        /// rotation follows the mouse closely during a drag.
        /// </summary>
        [SerializeField] private float _orbitPosSmoothTime = 0.1f;
        [SerializeField] private float _orbitRotSmoothTime = 0.1f;
        private float _orbitYSmoothTime = 0.1f;
        [SerializeField] private float _orbitDistanceSmoothTime = 0.2f;

        /// <summary>
        /// Mouse deltas above this magnitude count as a real drag. They change the cursor sprite
        /// and cancel a pending double-click, while smaller jitter still allows a double
        /// right-click teleport.
        /// </summary>
        private float _mouseAxisThreshHold = 0.025f;
        /// <summary>
        /// The position smoother is reset in OnEnable, in ResetPosition without smoothing, at
        /// panning setup and in fit-to-screen. Its isSmoothComplete result gates both the render
        /// update request and the tether hand-off.
        /// </summary>
        private RenderTools.PositionSmoother _positionSmoother = new RenderTools.PositionSmoother(2);
        private RenderTools.ValueSmoother _positionSmootherY = new RenderTools.ValueSmoother(0.5f, 1f, 0.004f,2);
        private RenderTools.RotationSmoother _rotationSmoother = new RenderTools.RotationSmoother(2);

        #endregion

        private float _touchRotSpeed = 1f;
        /// <summary>
        /// Signed pinch amount from GetTouchZoom for this frame; positive when the fingers spread
        /// apart.
        /// </summary>
        private float _touchZoomMagnitude;
        private float _touchZoomSpeed = 1.0f;
        /// <summary>
        /// Divides the raw pinch pixels before they reach the zoom momentum in HandleZoom or the
        /// orbit distance in HandleOrbit.
        /// </summary>
        private float _touchZoomDivider= 10f; 
        private bool _touchZoomActive;
        
        /// <summary>
        /// Current mode. HandleControlType and the public entry points write it, and
        /// ComputeTargetPosAndRot dispatches on it.
        /// </summary>
        [SerializeField] private CameraControlType _controlType;

        /// <summary>
        /// Mode seen at the end of the previous InitControlType. A difference from _controlType
        /// triggers that mode's one-time setup exactly once.
        /// </summary>
        [SerializeField] private CameraControlType _prevControlType;
        /// <summary>
        /// Set only after ComputeTargetPosAndRot, so during HandleOrbit it still holds last frame's
        /// mode. _prevControlType can't serve there because InitControlType has already synced it
        /// earlier in the same Update.
        /// </summary>
        private CameraControlType _lastType;

        //full type = Orbiting around object
        [SerializeField] private Transform _currentOrbitTarget; //to handle both parenting and transform as targets! <-- parenting problem passed to the camera view points
        /// <summary>
        /// World point the camera circles. It is copied from _currentOrbitTarget each frame, or set
        /// by a raycast when point-orbiting starts.
        /// </summary>
        [SerializeField] private Vector3 _currentOrbitPoint; //xyz coordinate points


        [Header("Settings")] [SerializeField] private bool _grounded; //grounded freecam

        /// <summary>
        /// When true, the orbit pick ray goes through the cursor; otherwise it goes straight out of
        /// the camera.
        /// </summary>
        [SerializeField] private bool _useCursorSetTargetPoint;
        /// <summary>
        /// When true, ResetOrbitRotations also copies the around-target angles into the self
        /// angles, so the camera looks straight at the orbit point.
        /// </summary>
        [SerializeField] private bool _centerTargetOrbiting;
        /// <summary>
        /// When true, HandleOrbit skips the clipping linecast and lets the camera pass through
        /// geometry.
        /// </summary>
        [SerializeField] private bool _ignoreMaskOrbiting;

        //Panning specific
        [SerializeField] private float _panningPosSmoothTime;
        /// <summary>
        /// Smooth times applied at the start of each pan drag. Left at their serialized values,
        /// they control how tightly the view follows the cursor.
        /// </summary>
        [SerializeField] private float _panningRotSmoothTime;
        private float _panningYSmoothTime;

        //layers to ignore in raycast
        [SerializeField] public LayerMask _orbitCamLayerMask;

        [Header("Internal data")] [SerializeField]
        private Vector3 _freeMoveDir;

        /// <summary>
        /// Yaw and pitch accumulators in degrees; the x fields hold yaw and the y fields hold
        /// pitch, combined as Quaternion.Euler(y, x, 0). The Self pair is the camera's look
        /// direction, and the AroundTarget pair is the direction from the orbit point back to the
        /// camera.
        /// </summary>
        [SerializeField] private float _xRotSelf;
        [SerializeField] private float _yRotSelf;
        [SerializeField] private float _xRotAroundTarget;
        [SerializeField] private float _yRotAroundTarget;
        /// <summary>
        /// Pending smooth resets. While a flag is set, HandleFree replaces its targets with these
        /// values until the camera is within 0.05 units, or within 0.1 degrees in yaw and pitch.
        /// </summary>
        [SerializeField] private Vector3 _resetTargetPosition;
        [SerializeField] private bool _resettingPos;
        [SerializeField] private Quaternion _resetTargetRotation;
        [SerializeField] private bool _resettingRot;
        [SerializeField] private Vector3 _targetPosition;
        [SerializeField] private Quaternion _targetRotation;

        //Data for checking double clicking on RMB 
        private float _lastRightClickTime;
        /// <summary>
        /// Refreshed from the pointer in every HandleInput. InitiateThirdPerson passes it to the
        /// avatar, so both read the same button states.
        /// </summary>
        [SerializeField] private MouseInputData _mouseInputData;

        /// <summary>
        /// Orbit distance before clipping and smoothing, exposed as UnsmoothedOrbitDistance.
        /// </summary>
        [SerializeField] private float _currentOrbitDistance;
        /// <summary>
        /// Created from _orbitPrefab the first time a point orbit starts. HandlePointOrbiting
        /// rotates around its position, so it must exist before that method runs.
        /// </summary>
        private GameObject _indicator; //indicator for orbiting
        /// <summary>
        /// Helper transform created in Awake. Handle3DMouse applies the device's translation and
        /// rotation to it, then reads the resulting pose back.
        /// </summary>
        private GameObject _3DTargetObj;
    
        /// <summary>
        /// False until the first panning frame has captured the drag-start data. It is cleared when
        /// Panning returns to Free, so each drag captures afresh.
        /// </summary>
        private bool _precisePanOnce;

        /// <summary>
        /// Mirrors the OrbitMode setting and switches the button layout. When true, Shift plus
        /// middle button orbits and middle alone pans; when false, Alt plus right button orbits and
        /// middle pans.
        /// </summary>
        private bool _revitMode;
        /// <summary>
        /// Set when a point orbit ends, so the following Free setup skips the follow-related
        /// dialogue.
        /// </summary>
        private bool _wasOrbitingPoint;
        /// <summary>
        /// Either 1 or -1, taken from the InvertUpDown setting. It flips the vertical key movement
        /// and the pitch input.
        /// </summary>
        private int _verticalInversionMultiplier;

        //consts for wheel-in speeds in calculations
        private float _wheelSpeed;
        /// <summary>
        /// Ramps toward the free-move cap while a movement key is held, and drops to zero as soon
        /// as none is held.
        /// </summary>
        private float _currentSpeed;

        /// <summary>
        /// Real time of the last frame on which the camera was still more than 0.01 from its
        /// target. Zero means no render update is pending.
        /// </summary>
        private float _lastMovementTime;
        /// <summary>
        /// Real time of the last frame on which the presenting camera was still more than 0.3 from
        /// its target. Zero means the pose has already been shared.
        /// </summary>
        private float _lastTetherTime;
        private bool _triggeredTether;

        //panning specific
        private Matrix4x4 _cameraPanInverse;
        /// <summary>
        /// Signed distance from the pan plane to the grabbed point, captured at drag start and used
        /// by GetPanOffset to scale screen motion into world motion.
        /// </summary>
        private float _cameraPanDepth;

        /// <summary>
        /// Pan offset under the cursor when the drag began. Each later frame subtracts it to get
        /// the movement since the drag started.
        /// </summary>
        private Vector2 _panOffsetAtDragStart;

        private Vector3 _panningNorm;
        private Vector3 _panningPos;
        private Vector3 _precisePanStart;

        /// <summary>
        /// Camera target at drag start. Panning always offsets from this fixed value instead of
        /// accumulating per-frame deltas, so the grabbed point stays under the cursor.
        /// </summary>
        private Vector3 _targetPositionAtDragStart;

        /// <summary>
        /// Helper object for point orbiting. InitControlType places it at the camera pose,
        /// HandlePointOrbiting rotates and moves it, and its pose becomes the camera target.
        /// </summary>
        private GameObject _orbitPointTarget;

        //orbiting for a point
        public GameObject _orbitPrefab;
        /// <summary>
        /// Accumulated mouse angles in degrees. HandlePointOrbiting applies only the difference
        /// between the current and last values each frame.
        /// </summary>
        private Vector2 _orbitLastAngle;
        private Vector2 _orbitCurrentAngle;
        private Vector2 _orbitStartAngle;

        #endregion

        private void Awake()
        {
            // Keeps the component only on a local user's rig. Remote copies and duplicates destroy
            // themselves before Instance or any subscription is touched.
            if (GetComponentInParent<User>() == null)
            {
                Debug.LogWarning(@"[VRC KB Cam] User not found");
                Destroy(this);
                return;
            }

            if (GetComponentInParent<User>().IsMine() == false)
            {
                Debug.LogWarning(@"[VRC KB Cam] Remote version, remove controller");

                Destroy(this);
                return;
            }

            if (Instance != null)
            {
                Debug.LogWarning(@"[VRC KB Cam] Duplicated instance found");
                Destroy(this);
                return;
            }

            Instance = this;
            // Caps the frame rate for the whole application, not just this camera.
            Application.targetFrameRate = 90;

            // The subscription tracks later changes to the view distance, and the next line
            // applies the current value right away.
            ReactiveStruct.GetGlobalDict("KBUI").GetValueAsObservable<float>("ViewDistance")
                .Subscribe(x => { Cam.farClipPlane = x; }).AddTo(this);
            Cam.farClipPlane = ReactiveStruct.GetGlobalValue<float>("KBUI", "ViewDistance");

            ReactiveStruct.GetGlobalDict("Settings").GetValueAsObservable<bool>("InvertUpDown")
                .Subscribe(a => { _verticalInversionMultiplier = a ? -1 : 1; });
            // Reads the current inversion setting once, because the subscription above only
            // handles updates after this point.
            if (ReactiveStruct.GetGlobalValue<bool>("Settings", "InvertUpDown"))
                _verticalInversionMultiplier = -1;
            else
                _verticalInversionMultiplier = 1;

            ReactiveStruct.GetGlobalDict("Settings").GetValueAsObservable<bool>("OrbitMode")
                .Subscribe(a => { _revitMode = a; });
            _revitMode = ReactiveStruct.GetGlobalValue<bool>("Settings", "OrbitMode");

            // True only when a follow target exists and its parent avatar controller differs from
            // the local user's own third-person avatar, i.e. when following someone or something
            // else. A target without a controller also yields true. DistinctUntilChanged emits
            // only on changes.
            RxFollowMode =
                Observable.EveryUpdate()
                    .Where(_ => User.LocalInstance!=null)
                    .Select(_ =>
                    {
                        if (CurrentFollowTarget == null)
                        {
                            return false;
                        }

                        ThirdPersonAvatarController walkAvatar = User.LocalInstance.ThirdPersonAvatar;
                        ThirdPersonAvatarController follow =
                            CurrentFollowTarget.GetComponentInParent<ThirdPersonAvatarController>();
                        return walkAvatar != follow;
                    }).DistinctUntilChanged().ToReactiveProperty();

            _3DTargetObj = new GameObject();
            
            // When VR following is switched off elsewhere, the camera drops its target and returns
            // to independent Free movement.
            _user.RxFollowingVR.Subscribe(a =>
            {
                if (!a)
                {
                    StopFollowingVR();
                }
            }).AddTo(this);
        }

        private void OnEnable()
        {
            // Seeds the smoothers and angle accumulators with the camera's current pose, so
            // enabling the component doesn't swing the view. Euler y becomes yaw and Euler x
            // becomes pitch.
            _positionSmoother.reset(Cam.transform.position);
            _rotationSmoother.reset(Cam.transform.rotation);
            _xRotSelf = Cam.transform.rotation.eulerAngles.y;
            _yRotSelf = Cam.transform.rotation.eulerAngles.x;
            _controlType = CameraControlType.Free;
            Cam.enabled = true;
        }

        /// <summary>
        /// When set, Update passes the camera transform to this callback and skips input, mode
        /// handling, smoothing and tethering.
        /// </summary>
        public System.Action<Transform> UpdateOverride;
       
        private void Update()
        {
            if (UpdateOverride != null)
            {
                UpdateOverride(Cam.transform);
                return;
            }
            
            _fixedUpdateSpeed = Time.fixedDeltaTime;
            HandleInput();
            // Order matters: the mode is chosen from this frame's input, set up once if it
            // changed, and only then used to compute targets. _lastType is updated after the
            // compute step, so HandleOrbit can still see the previous mode.
            HandleControlType();
            InitControlType();
            ComputeTargetPosAndRot();
            _lastType = _controlType;
            SmoothUpdate();
            TetherUpdate();
        }

        /// <summary>
        /// Pinch detection runs every frame, so _touchZoomActive and _touchZoomMagnitude are fresh
        /// before any mode handler reads them.
        /// </summary>
        private void HandleTouchInput()
        {
            _touchZoomMagnitude = 0f;
            _touchZoomActive = GetTouchZoom(out _touchZoomMagnitude);
        }

        private void SmoothUpdate() //smooths the final transformations a bit
        {
            // Records the last time the camera was still noticeably away from its target, which
            // starts the settle timer used below.
            if (Vector3.Distance(Cam.transform.position, _targetPosition) > 0.01f)
            {
                _lastMovementTime = Time.realtimeSinceStartup;
            }
            
            // The smoother receives the whole target each frame, so a target that moves every
            // frame is followed with a lag set by _posSmoothTime.
            Cam.transform.position = _positionSmoother.smooth(_targetPosition, Time.deltaTime, _posSmoothTime, 0.004f);
           
            Quaternion targetRotation = _rotationSmoother.smooth(_targetRotation, Time.deltaTime, _rotSmoothTime, 0.72f); // we never use the Y Smoothing (in case we need to turn off one of them)
            Vector3 rot = targetRotation.eulerAngles;
            // Roll is forced to zero, so any roll in the smoothed rotation never reaches the
            // camera.
            Cam.transform.eulerAngles = new Vector3(rot.x, rot.y,0f);

            // Fires once per stop. Example: motion ends at t = 10.0; at t = 10.31, with the
            // smoother finished, the render control is notified and the timer goes back to zero
            // until the next move.
            if (_lastMovementTime != 0f && Time.realtimeSinceStartup - _lastMovementTime > 0.3f && _positionSmoother.isSmoothComplete())
            {
                _lastMovementTime = 0f;
                WelmeTorRenderControl.GetGlobalInstance().NowIsAGoodTimeToUpdateIfNeeded(Cam.transform.position);
            }
        }

        /// <summary>
        /// Runs only while presenting and not following VR. The first frame shares the pose at
        /// once; after that, each movement is shared again once it has settled.
        /// </summary>
        private void TetherUpdate()
        {
            if (_user.RxPresenting.Value && !_user.RxFollowingVR.Value)
            {
                // Any frame where the camera still trails its target by more than 0.3 restarts the
                // settle timer.
                if (Vector3.Distance(Cam.transform.position, _targetPosition) > 0.3f)
                {
                    _lastTetherTime = Time.realtimeSinceStartup;
                }

                // On the first presenting frame the pose is pushed at once, with a 0.1 sideways
                // offset, and an XR user is placed 0.3 in front of the camera.
                if (_triggeredTether==false) // we wait until the other user's camera movement is complete, feels much better.
                {
                    _triggeredTether = true;

                    SessionManager.Instance.UpdateSessionProperty<Vector3>(SessionManager.KEY_GROUP_DESTINATION, Cam.transform.position + Cam.transform.right*0.1f );
                    SessionManager.Instance.UpdateSessionProperty<Quaternion>(SessionManager.KEY_GROUP_ORIENTATION, Cam.transform.rotation );

                    if (User.LocalInstance.RxXRUserPresence.Value)
                    {
                        _user.TeleportXRTo( _user.XRRig.GetPosFromHeadPos( Cam.transform.position+Cam.transform.forward*0.3f) );
                    }
                }
                else
                {
                    // After 0.3 s of real time without large movement and with smoothing done, the
                    // pose is shared again. Clearing the timer makes this happen once per move.
                    if (_lastTetherTime != 0f && Time.realtimeSinceStartup - _lastTetherTime > 0.3f && _positionSmoother.isSmoothComplete())
                    {
                        _lastTetherTime = 0f; 
                        if (User.LocalInstance.RxXRUserPresence.Value)
                        {
                            _user.TeleportXRTo( _user.XRRig.GetPosFromHeadPos( Cam.transform.position+Cam.transform.forward*0.3f) );
                        }
                        
                        SessionManager.Instance.UpdateSessionProperty<Vector3>(SessionManager.KEY_GROUP_DESTINATION, Cam.transform.position );
                        SessionManager.Instance.UpdateSessionProperty<Quaternion>(SessionManager.KEY_GROUP_ORIENTATION, Cam.transform.rotation );
                    }
                }
            }
            else
            {
                // Leaving presentation re-arms the immediate first push for the next session.
                _triggeredTether = false;
                _lastTetherTime = 0f;
            }

        }

        private void OnDisable()
        {
            Cam.enabled = false;
        }

        /// <summary>
        /// Only replaces the target. The current mode stays, and HandleFix or HandleOrbit read the
        /// new target on their next run.
        /// </summary>
        public void SetTransformTarget(Transform t)
        {
            _currentOrbitTarget = t;
        }

        /// <summary>
        /// Cancels pending smooth resets so the new mode isn't overridden by reset targets left
        /// over from an earlier call.
        /// </summary>
        public void ChangeControlType(CameraControlType type)
        {
            _controlType = type;
            _resettingRot = false;
            _resettingPos = false;
        }

        /// <summary>
        /// Any non-Free mode is abandoned and its target dropped, because only HandleFree applies
        /// _resetTargetPosition.
        /// </summary>
        public void ResetPosition(Vector3 pos, bool smooth = true)
        {
            if (_controlType != CameraControlType.Free)
            {
                _controlType = CameraControlType.Free;
                _currentOrbitTarget = null;
            }

            // The snap path sets target, smoother and camera together, so nothing eases from the
            // old place.
            if (smooth==false)
            {
                _targetPosition = pos;
                _positionSmoother.reset( pos);
                _resettingPos = false;
                Cam.transform.position = _targetPosition;
            }
            else
            {
                // HandleFree applies this target on the following frames. The extra SmoothUpdate
                // here advances one step toward the current _targetPosition.
                _resetTargetPosition = pos;
                _resettingPos = true;
                SmoothUpdate();
            }
        }

        public void ResetRotation(Quaternion rot, bool smooth = true)
        {
            if (_controlType != CameraControlType.Free)
            {
                // Leaving Orbit around the user's own avatar turns WalkMode off; leaving any other
                // target just hides the orbit indicator.
                if (_currentOrbitTarget == _user.ThirdPersonAvatar.orbitTarget)
                {
                    ReactiveStruct.SetGlobalValue("KBUI", "WalkMode", false);
                }
                else
                {
                    if (_indicator != null)
                    {
                        _indicator.SetActive(false);
                    }
                }

                _controlType = CameraControlType.Free;
                _currentOrbitTarget = null;
            }
            
            if (smooth==false)
            {
                _targetRotation = rot;
                _rotationSmoother.reset(rot);
                _resettingRot = false;
                Cam.transform.rotation = _targetRotation;
                // Syncs the yaw and pitch accumulators with the new rotation; otherwise the next
                // HandleFree would rebuild the old rotation from them.
                ResetSelfRotation(rot);
            }
            else
            {
                _resetTargetRotation = rot;
                _resettingRot = true;
                SmoothUpdate();
            }
            
        }

        /// <summary>
        /// While the user is typing text, WSADQE isn't sampled, so chat keys don't move the camera.
        /// </summary>
        private void HandleInput()
        {
            _mouseInputData.Update(_pointer);
            HandleTouchInput();

            //WSAD

            _freeMoveDir = _desktopUser.Texting ? Vector3.zero : WSADQE();
        }

        private void HandleControlType()
        {
            //gets the desired casecontroltype
            switch (_controlType)
            {
                // Fix leaves only through a middle-button pan, and never while the user is inside
                // another user's presentation.
                case CameraControlType.Fix:
                    if (_mouseInputData.MiddleMB.Down && !User.LocalInstance.RxInOtherPresentation.Value) _controlType = CameraControlType.Panning;
                    break;
                case CameraControlType.Free:

                    // A point orbit starts only when no transform target is set. It picks its
                    // point from the cursor and ignores the clipping mask.
                    if (_currentOrbitTarget == null)
                        if ((_revitMode&& Input.GetKey(KeyCode.LeftShift) && _mouseInputData.MiddleMB.Down )
                            ||( _revitMode == false &&
                                Input.GetKey(KeyCode.LeftAlt) && _mouseInputData.RightMB.Down))
                        {
                            //orbiting displays the control points in some way
                            _controlType = CameraControlType.Orbit;
                            _centerTargetOrbiting = false;
                            _useCursorSetTargetPoint = true;
                            _ignoreMaskOrbiting = true;
                        }

                    // Checked after the orbit test. In the Shift-orbit layout the pan test
                    // excludes Shift, so both can't fire together; in the Alt layout, a middle
                    // press in the same frame overrides the orbit choice. A three-finger moving
                    // touch also pans.
                    if (
                        //panning start
                        _revitMode == false && _mouseInputData.MiddleMB.Down ||
                        (_revitMode && _mouseInputData.MiddleMB.Down && !Input.GetKey(KeyCode.LeftShift)) ||
                        (Input.touches.Length == 3 && Input.touches[0].phase == TouchPhase.Moved && !User.LocalInstance.RxInOtherPresentation.Value))
                    {
                        //panning
                        _controlType = CameraControlType.Panning;
                    }

                    break;
                case CameraControlType.Panning:
                    //if panning then middle mouse button is held down and its panning, else exit
                    if (_mouseInputData.LeftMB.Down || _mouseInputData.RightMB.Down || _mouseInputData.MiddleMB.Up || (Input.touches.Length!=0 && (( Input.touches[0].phase == TouchPhase.Canceled ||  Input.touches[0].phase == TouchPhase.Ended))))
                    {
                        // Any other button press, release of the middle button, or the first touch
                        // ending or being cancelled ends the pan. _precisePanOnce is cleared so
                        // the next drag captures new start data.
                        _controlType = CameraControlType.Free;
                        _precisePanOnce = false;
                    }

                    break;
                case CameraControlType.Orbit:
                    // A point orbit ends when its button is released. The flags go back to
                    // centered, masked orbiting, and _wasOrbitingPoint suppresses the follow
                    // dialogue in the Free setup.
                    if (_currentOrbitTarget == null)
                        //orbiting logic
                        if (_revitMode == false && _mouseInputData.RightMB.Up || _revitMode && _mouseInputData.MiddleMB.Up)
                        {
                            _controlType = CameraControlType.Free;
                            _centerTargetOrbiting = true;
                            _useCursorSetTargetPoint = false;
                            _ignoreMaskOrbiting = false;
                            //turn off the indicator

                            if (_indicator != null)
                            {
                                _indicator.SetActive(false);
                            }

                            _wasOrbitingPoint = true;
                        }

                    // A middle press during any orbit switches straight to panning and drops the
                    // target, but not while the user is in another user's presentation.
                    if (_revitMode == false && _mouseInputData.MiddleMB.Down ||
                        (_revitMode && _mouseInputData.MiddleMB.Down && !Input.GetKey(KeyCode.LeftShift)))
                    {
                        //this is for use instant panning, if he uses orbit mouse button (can be changed)
                        if ( !User.LocalInstance.RxInOtherPresentation.Value)
                        {
                            _centerTargetOrbiting = true;
                            _useCursorSetTargetPoint = false;
                            _ignoreMaskOrbiting = false;
                            if (_currentOrbitTarget == _user.ThirdPersonAvatar.orbitTarget)
                            {
                                ReactiveStruct.SetGlobalValue("KBUI", "WalkMode", false);
                            }
                            else
                            {
                                if (_indicator != null)
                                {
                                    _indicator.SetActive(false);
                                }
                            }

                            _controlType = CameraControlType.Panning;
                            _currentOrbitTarget = null;
                        }
                    }

                    break;
            }
        }

        private void InitControlType()
        {
            // Runs a mode's setup only on the frame its mode first differs from the last one seen
            // here.
            if (_prevControlType != _controlType)
                switch (_controlType)
                {
                    case CameraControlType.Fix:
                        CursorSpriteManager.Instance.currentSpriteMode = CURSORSPRITE.NORMAL;
                        break;
                    case CameraControlType.Free:
                        _wheelSpeed = 0;
                        // Free movement continues from where the camera actually is, instead of
                        // from the last target of the previous mode.
                        _targetPosition = Cam.transform.position;
                        if (_prevControlType == CameraControlType.Orbit)
                        {
                            if (_currentOrbitTarget == !_user.ThirdPersonAvatar.orbitTarget)
                            {
                                if (!_wasOrbitingPoint)
                                {
                                    DialogueController.KBInstance.CallDialogue("Assistant now moves independently",2f);
                                }
                            }
                            else
                                DialogueController.KBInstance.CallDialogue("Assistant is now in Fly mode",2f);
                        }

                        _wasOrbitingPoint = false;
                        break;
                    case CameraControlType.Orbit:
                        _wheelSpeed = 0;
                        // Created once and reused by every later point orbit.
                        if (_orbitPointTarget == null)
                        {
                            _orbitPointTarget = new GameObject();
                        }

                        if (_currentOrbitTarget == _user.ThirdPersonAvatar.orbitTarget)
                        {
                            DialogueController.KBInstance.CallDialogue("Assistant is now in Walk mode",2f);
                        }
                        

                        // Near-instant smoothing, so the camera follows the orbit helper closely.
                        _posSmoothTime = 0.05f;
                        _rotSmoothTime = 0.05f;
                        _YSmoothTime = 0f;

                        _orbitPointTarget.transform.position = Cam.transform.position;
                        _orbitPointTarget.transform.rotation = Cam.transform.rotation;

                        // All three angle pairs start equal, so the first HandlePointOrbiting
                        // frame applies a zero rotation difference.
                        Vector3 euler = transform.eulerAngles;
                        _orbitStartAngle.x = euler.y;
                        _orbitStartAngle.y = euler.x;

                        _orbitLastAngle.x = _orbitStartAngle.x;
                        _orbitLastAngle.y = _orbitStartAngle.y;

                        _orbitCurrentAngle.x = _orbitStartAngle.x;
                        _orbitCurrentAngle.y = _orbitStartAngle.y;

                        break;
                }

            _prevControlType = _controlType;
        }

        private bool mouse3dBool;
        private float mouse3dTimer;
        private Quaternion mouse3dPreviousQuat;
        
        /// <summary>
        /// Fit-to-screen keys work only in Free mode. Panning uses touch input only when exactly
        /// three touches are down.
        /// </summary>
        private void ComputeTargetPosAndRot()
        {
            //calculates the according position and rotation the desired control type
            switch (_controlType)
            {
                case CameraControlType.Fix:
                    HandleFix();
                    break;
                case CameraControlType.Free:
                    HandleFree();
                    FitToScreenUpdate();
                    break;
                case CameraControlType.Orbit:
                    HandleOrbit();
                    break;
                case CameraControlType.Panning:
                    HandlePanning(Input.touches.Length == 3);
                    break;
            }


            // The welcome-room clamp runs after every mode, so no mode can place the target
            // outside the room.
            if (_user.InWelcomeRoom)
                ClampToRoom();
        }

        private Vector3 WSADQE()
        {
            var dir = Vector3.zero;
            // Horizontal keys follow the camera axes, while Q and E move along world up, flipped
            // by the inversion setting.
            if (Input.GetKey(KeyCode.W)) dir += Cam.transform.forward;

            if (Input.GetKey(KeyCode.S)) dir -= Cam.transform.forward;

            if (Input.GetKey(KeyCode.A)) dir -= Cam.transform.right;

            if (Input.GetKey(KeyCode.D)) dir += Cam.transform.right;

            if (Input.GetKey(KeyCode.Q))
                dir += Vector3.up * _verticalInversionMultiplier;

            if (Input.GetKey(KeyCode.E)) dir -= Vector3.up * _verticalInversionMultiplier;

            // Yields a unit vector or zero, so diagonals aren't faster: W+D gives forward+right at
            // length 1, and opposing keys cancel to zero.
            return Vector3.ClampMagnitude(dir, 1).normalized;
        }

        private void HandleFix()
        {
            // With no target the previous targets stay unchanged, so the camera holds still.
            if (_currentOrbitTarget != null)
            {
                if (_currentOrbitTarget.GetComponentInParent<User>() != null)
                {
                    // The local user's own transform is followed with zero smoothing; another
                    // user's is followed at half the defaults (0.15 s and 0.125 s).
                    _posSmoothTime = _currentOrbitTarget.GetComponentInParent<User>().IsMine()
                        ? 0f
                        : _defaultPosSmoothTime / 2;
                    _rotSmoothTime = _currentOrbitTarget.GetComponentInParent<User>().IsMine()
                        ? 0f
                        : _defaultRotSmoothTime / 2;
                }

                _targetPosition = _currentOrbitTarget.position;
                _targetRotation = _currentOrbitTarget.rotation;
            }
        }

        public CameraControlType ControlType => _controlType;

        /// <summary>
        /// The same transform orbit and fix modes use, exposed for following logic such as
        /// RxFollowMode and TeleportTo.
        /// </summary>
        public Transform CurrentFollowTarget
        {
            get { return _currentOrbitTarget;
                        
            }
            }

        public float UnsmoothedOrbitDistance => _currentOrbitDistance;

        private void HandleFree()
        {
            // When the 3D mouse drove the target this frame, normal Free input is skipped
            // entirely.
            if (GlobalData.Options.IsBeta)
                if (Handle3DMouse()) return;

            _posSmoothTime = _user.InWelcomeRoom ? 0.5f : _defaultPosSmoothTime;
            _rotSmoothTime = _defaultRotSmoothTime;
            _YSmoothTime = _defaultYSmoothTime;

            Vector3 moveDist = default;
            // Zoom toward the cursor ray instead of the camera forward: in the Shift layout unless
            // Shift is held, in the Alt layout only while Alt is held.
            bool normalizedMove = (_revitMode == false && Input.GetKey(KeyCode.LeftAlt) ||
                                  (_revitMode && !Input.GetKey(KeyCode.LeftShift)));
            moveDist = HandleZoom(normalizedMove) * (_user.InWelcomeRoom ? 2 : 3.2f);
            
            if (_touchZoomActive)
            {
                moveDist += HandleZoom(normalizedMove,_touchZoomActive) * (_user.InWelcomeRoom ? 2 : 3.2f);
            }

            //double click right mouse button to teleport to a point
            TeleportCheck();
            // Keys are checked in order, so within each axis a later key overrides an earlier one
            // (Down over Up, Right over Left).
            float dx=0f;
            float dy = 0f;
            //arrow orbiting alternative
            if (Input.GetKey(KeyCode.UpArrow))
            {
                dy = -lookaroundspeed * Time.deltaTime * _freeVerticalRotSpeed * _verticalInversionMultiplier;
            }
            if (Input.GetKey(KeyCode.DownArrow))
            {
                dy = lookaroundspeed * Time.deltaTime * _freeVerticalRotSpeed * _verticalInversionMultiplier;
            }
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                dx = -lookaroundspeed * Time.deltaTime * _freeHorizontalRotSpeed;
            }
            if (Input.GetKey(KeyCode.RightArrow))
            {
                dx = lookaroundspeed * Time.deltaTime * _freeHorizontalRotSpeed ;
            }
            //arrow orbiting alternative

            if (_mouseInputData.RightMB.Hold || Input.touches.Length == 2 && _touchZoomActive==false)
            {

                // Mouse look uses a fixed 0.016 factor instead of deltaTime, because mouse axes
                // already measure motion per frame. An axis of 1 gives 1.6 degrees of yaw.
                if (Input.touches.Length!=2)
                {
                    dx = _mouseInputData.MouseAxes.x * 0.016f * _freeHorizontalRotSpeed;
                    dy =  -_mouseInputData.MouseAxes.y  * 0.016f  * _freeVerticalRotSpeed;
                    // A real drag hides the cursor and clears the double-click timer, so a drag
                    // followed by a click isn't taken as a double-click.
                    if (_mouseInputData.MouseAxes.magnitude > _mouseAxisThreshHold)
                    {
                        CursorSpriteManager.Instance.currentSpriteMode = CURSORSPRITE.EMPTY;
                        _lastRightClickTime = 0;
                    }
                }
                else
                {

                    // Two-finger drags without a pinch rotate using the first finger's pixel
                    // delta.
                    dx = Input.touches[0].deltaPosition.x * _orbitHorizontalRotSpeed * 0.001f*_touchRotSpeed  ;
                    dy = -1f * Input.touches[0].deltaPosition.y *_orbitVerticalRotSpeed * 0.001f*_touchRotSpeed;

                }

            }
            else
            {
                CursorSpriteManager.Instance.currentSpriteMode = CURSORSPRITE.NORMAL;
            }

            _xRotSelf += dx;
            _yRotSelf += dy *_verticalInversionMultiplier;

            // Yaw accumulates freely; only pitch is clamped, so the view can't tip past straight
            // up or down.
            _yRotSelf = ClampYAngle(_yRotSelf, _minVerticalAngle, _maxVerticalAngle);

            _targetRotation = Quaternion.Euler(_yRotSelf, _xRotSelf,0);

            // Speed cap in units per second: 2 in the welcome room, 3.2 elsewhere, doubled with
            // Shift.
            float freeMoveSpeed = (_user.InWelcomeRoom ? _freeMoveSpeed : _freeMoveSpeed*1.6f) * (Input.GetKey(KeyCode.LeftShift) ? _runMultiplier : 1);
            float acceleration = _user.InWelcomeRoom ? _acceleration : _acceleration;
            if (Input.GetKey(KeyCode.W) ||
                Input.GetKey(KeyCode.A) ||
                Input.GetKey(KeyCode.S) ||
                Input.GetKey(KeyCode.D) ||
                Input.GetKey(KeyCode.Q) ||
                Input.GetKey(KeyCode.E))
            {
                // Linear ramp: at 10 units/s² and 60 fps, each frame adds about 0.17 until the cap
                // is reached, then the speed is pinned to the cap.
                if (_currentSpeed < freeMoveSpeed)
                    _currentSpeed += Time.deltaTime * acceleration;
                else
                    _currentSpeed = freeMoveSpeed;
            }
            else
            {
                _currentSpeed = 0f;
            }


            // Key movement and zoom momentum are both per-second values, so they are integrated
            // together with deltaTime.
            _targetPosition += (_freeMoveDir * _currentSpeed + moveDist) * Time.deltaTime;

            // A pending reset overrides everything computed above until it completes.
            if (_resettingPos) _targetPosition = _resetTargetPosition;

            if (_resettingRot) _targetRotation = _resetTargetRotation;

            if (_resettingPos)
                if ((Cam.transform.position - _resetTargetPosition).magnitude < 0.05f)
                    _resettingPos = false;

            // Ends the rotation reset once yaw and pitch are each within 0.1 degrees, then resyncs
            // the accumulators so later input continues from the reached orientation.
            if (_resettingRot)
                if (Mathf.Abs(Cam.transform.rotation.eulerAngles.x - _targetRotation.eulerAngles.x) < 0.1f)
                    if (Mathf.Abs(Cam.transform.rotation.eulerAngles.y - _targetRotation.eulerAngles.y) < 0.1f)
                    {
                        _resettingRot = false;
                        ResetSelfRotation(Cam.transform.rotation);
                    }
        }

        /// <summary>
        /// The device takes over when its rotation changed or it reports translation, and it keeps
        /// control for about 0.1 s after motion stops. Any key or mouse input hands control back at
        /// once.
        /// </summary>
        private bool Handle3DMouse()
        {
            try
            {
                if (Quaternion.Angle(mouse3dPreviousQuat, SpaceNavigator.Rotation) > 0f ||
                    SpaceNavigator.Translation.magnitude > 0f)
                {
                    mouse3dBool = true;
                    mouse3dTimer = 0f;
                    CursorSpriteManager.Instance.currentSpriteMode = CURSORSPRITE.NORMAL;
                }

                if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.S) ||
                    Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.Q) || Input.GetKey(KeyCode.E) ||
                    _mouseInputData.RightMB.Down || _mouseInputData.LeftMB.Down || _mouseInputData.RightMB.Hold ||
                    Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.DownArrow) ||
                    Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.RightArrow))
                    mouse3dBool = false;


                if (mouse3dBool)
                {
                    _3DTargetObj.transform.position = _targetPosition;

                    // Translation is applied in local space, yaw around world up and pitch around
                    // the local right axis, so the horizon stays level.
                    _3DTargetObj.transform.Translate(SpaceNavigator.Translation, Space.Self);
                    _3DTargetObj.transform.Rotate(Vector3.up, SpaceNavigator.Rotation.Yaw() * Mathf.Rad2Deg, Space.World);
                    _3DTargetObj.transform.Rotate(Vector3.right, SpaceNavigator.Rotation.Pitch() * Mathf.Rad2Deg, Space.Self);

                    _xRotSelf = _3DTargetObj.transform.eulerAngles.y;
                    _yRotSelf = _3DTargetObj.transform.eulerAngles.x;

                    _yRotSelf = ClampYAngle(_yRotSelf, _minVerticalAngle, _maxVerticalAngle);

                    _3DTargetObj.transform.rotation = Quaternion.Euler(_yRotSelf, _xRotSelf, 0f);
                    _targetRotation = _3DTargetObj.transform.rotation;
                    _targetPosition = _3DTargetObj.transform.position;

                    mouse3dPreviousQuat = SpaceNavigator.Rotation;

                    if (mouse3dTimer < 0.1f)
                        mouse3dTimer += Time.deltaTime;
                    else
                        mouse3dBool = false;

                    return true;
                }

                // While idle, the helper's rotation follows the normal target, so the next device
                // motion starts from the current view.
                _3DTargetObj.transform.rotation = _targetRotation;
                return false;
            }
            catch (Exception e)
            {
                // Device errors are logged, and the frame falls back to ordinary Free input.
                Debug.Log("[DesktopCameraController] 3D Mouse exception " + e.Message);
                return false;
            }
        }

        private void ResetSelfRotation(Quaternion rotation)
        {
            //whenever self rotation during the orbiting/free movement is changed its reset so it matches up with the "control" part of the camera, this is used for resetting scaling to 1 so the self rotation doesnt randomly orbit
            float tempy = rotation.eulerAngles.y;
            // Example: a rotation with Euler x of 350 gives a pitch of -10 after ClampYAngle,
            // because ClampYAngle maps angles above 270 into the negative range.
            float tempx = rotation.eulerAngles.x;
            _xRotSelf = tempy;
            _yRotSelf = ClampYAngle(tempx, _minVerticalAngle, _maxVerticalAngle);
        }

        private void TeleportCheck()
        {

            // A two-finger touch that begins counts as a right click, so a double two-finger tap
            // can also teleport.
            if (_mouseInputData.RightMB.Down || Input.touches.Length == 2 && Input.touches[0].phase == TouchPhase.Began)
            {
                // A second press within 0.4 s teleports, but only with an unlocked cursor, no text
                // entry and a nearly still mouse. Resetting the time to zero stops a third press
                // from chaining another teleport.
                float now = Time.realtimeSinceStartup;
                //check for time diff to determinate if its a double click 
                if (now - _lastRightClickTime < 0.4f && DesktopUser.Instance.CursorLocked == false &&
                    _user.DesktopUserInstance.Texting == false &&
                    _mouseInputData.MouseAxes.magnitude < _mouseAxisThreshHold)
                {
                    TeleportTo();
                    _lastRightClickTime = 0;
                }
                else
                {
                    _lastRightClickTime = now;
                }
            }
        }

        private void TeleportTo()
        {
            RaycastHit hit;
            // Casts up to 10000 units along the pointer. A miss moves the camera 10 units along
            // the pointer ray.
            if (_pointer.GetRaycastHit(out hit,
                    distance: 10000f) &&
                hit.collider != null
            )
            {
                bool isWelcomeRoom = _user.InWelcomeRoom;
                // In the welcome room the hit is converted from model space to normal space, and
                // the view state is switched off before moving.
                Vector3 currentPos = isWelcomeRoom ? BIMManager.Instance.ModelToNormalPosition(hit.point) : hit.point;

                if (isWelcomeRoom)
                {
                    _user.ChangeViewState(false);
                }

                // Floor-like hits place the eye UserHeight above the point; other surfaces back
                // the camera 0.3 off toward its current side.
                bool isUpVector = Vector3.Dot(Vector3.up, hit.normal) >
                                  0.5f; //checks if the up vector angle of the object we hit is more than 45 degrees to the up
                
                Vector3 vecWithTp = Instance.Cam.transform.position - hit.point;
                Vector3 offset = isUpVector ? Vector3.up * ReactiveStruct.GetGlobalValue<float>("KBUI","UserHeight") :vecWithTp.normalized*0.3f;
                Vector3 newPos = currentPos + offset;
                // While walking the own avatar, the target is lifted by UserHeight, pulled 0.5
                // back toward the camera, then grounded.
                if (Instance.CurrentFollowTarget == _user.ThirdPersonAvatar.orbitTarget)
                {
                    offset = Vector3.up * ReactiveStruct.GetGlobalValue<float>("KBUI", "UserHeight") + vecWithTp.normalized*0.5f;
                    newPos  = ThirdPersonTeleportCalculations(currentPos + offset);
                }

                _user.SetKBCameraPos(newPos, smooth: true);
            }
            else
            {
                _user.SetKBCameraPos(Cam.transform.position + _pointer.GetRay().direction * 10, smooth: true);
            }
        }

        private Vector3 ThirdPersonTeleportCalculations(Vector3 targetPos)
        {
            var eyeHeight = ReactiveStruct.GetGlobalValue<float>("KBUI","UserHeight")-0.1f;//-0.1 is a magic number due to model differences negligible
            RaycastHit hit;

            var temp = RenderTools.RaycastWithTolerance(targetPos, Vector3.down, out hit, 1000, LayerMask.GetMask("Inspection", "ModelViewRoom", "WalkableUGC"), 0.3f);

            // Snaps to ground plus eye height only when that doesn't end up more than 0.5 above
            // the target. Example: target y 3, ground 0, eye 1.6 gives 1.6, which is below 3.5, so
            // y becomes 1.6; ground at 2.5 would give 4.1, so the target is kept.
            if (temp && hit.point.y+eyeHeight< targetPos.y+0.5f)
            {
                return   hit.point+new Vector3(0,eyeHeight,0);
            }

            return targetPos;
        }


        //orbiting

        private void ResetOrbitRotations()
        {
            //calculates the degrees we are currently looking towards, to make a controlled switch towards orbital movement
            Vector3 forward = _currentOrbitPoint - Cam.transform.position;
            // A camera sitting on the orbit point would make a zero look vector, so the camera's
            // forward is used instead.
            if (forward.magnitude < 0.001f)
            {
                forward = Cam.transform.forward;
            }

            // Around-target angles are taken from the camera-to-point direction, so HandleOrbit's
            // point minus forward times distance reproduces the current camera position and
            // orbiting starts without a jump.
            Quaternion rot = Quaternion.LookRotation(forward.normalized, Vector3.up);
            _xRotAroundTarget = rot.eulerAngles.y;
            _yRotAroundTarget = ClampYAngle(rot.eulerAngles.x, _minVerticalAngle, _maxVerticalAngle);

            if (_centerTargetOrbiting)
            {
                _xRotSelf = _xRotAroundTarget;
                _yRotSelf = _yRotAroundTarget;
            }
        }

        private Vector3 HandleZoom(bool focusZoom, bool touch=false)
        {
            // The hit, with the orbit layer mask, decides both the zoom direction and how far
            // zooming in may go.
            RaycastHit hit;
            _pointer.GetRaycastHit(out hit, overrideMask: _orbitCamLayerMask);

            var distanceToFixPoint = 5f;
            var minZoomDistance = 0.3f;
            float zoomNormalizerMultiplyerWalkMode = _user.InWelcomeRoom ? 0.5f : 1f;
            var free_speedDecay = 0.05f; //kind of the opposite of a drag multiplyer

            //kind of stepwise wedge sum limiter
            if (touch == false)
            {
                // Momentum grows faster while scrolling keeps the same direction. From rest, a
                // wheel value of 0.1 adds about 0.1 / 0.05 ≈ 2. The next same-direction step adds
                // a further 0.3 * |speed|, and a reversal adds only the base amount.
                _wheelSpeed += (1 + (Mathf.Sign(_wheelSpeed) == Mathf.Sign(_mouseInputData.WheelAxis)
                                    ? Mathf.Abs(minZoomDistance * _wheelSpeed)
                                    : 0)) * zoomNormalizerMultiplyerWalkMode *
                               _mouseInputData.WheelAxis /
                               (free_speedDecay + 0.0001f);
            }
            else
            {
                focusZoom = true;
                _wheelSpeed += _touchZoomMagnitude / _touchZoomDivider * _touchZoomSpeed;
            }
            

            // Exponential decay with a 0.05 s time constant; at 60 fps the momentum keeps about 72
            // percent each frame.
            _wheelSpeed *= Mathf.Exp(-Time.deltaTime / (free_speedDecay + 0.0001f));

            Vector3 moveDirection;
            moveDirection = (focusZoom ? _pointer.GetRay().direction : Cam.transform.forward);

            // Pressing Alt in the Alt layout kills leftover momentum, so switching zoom targets
            // doesn't fling the camera.
            if (_revitMode == false && Input.GetKeyDown(KeyCode.LeftAlt))
            {
                _wheelSpeed = 0;
            }


            // With a hit, zoom heads from the cursor's near-plane point to the hit and may travel
            // at most the remaining distance. When zooming in, a 0.02 margin, or 1.5 times the
            // cave wall distance, is kept, and the result is clamped to 0 to 5.
            if (hit.collider != null & focusZoom)
            {
                Vector3 mp = Cam.ScreenToWorldPoint( touch
                    ? new Vector3(Input.touches[0].position.x, Input.touches[0].position.y, 0)
                    : new Vector3(_mouseInputData.CursorPosition.x, _mouseInputData.CursorPosition.y, 0));
                if (GlobalData.Settings.caveSettings.IsActive)
                {
                    mp = CaveCameraController.CaveCams.GetScreenToWorldPos(Input.mousePosition);
                }
                
                Vector3 hitPoint = hit.point;

                
                moveDirection = (hitPoint - mp).normalized;
                distanceToFixPoint = Vector3.Distance(hitPoint, mp);
                if (_wheelSpeed >= 0)
                {
                    distanceToFixPoint -= GlobalData.Settings.caveSettings.IsActive ? CaveCameraController.CaveCams.GetCamera(Input.mousePosition).transform.parent.GetComponent<SingleCaveCameraController>().WallDistance*1.5f : 0.02f;
                }

                distanceToFixPoint = Mathf.Clamp(distanceToFixPoint, 0, 5);
            }

            // Speed is limited to 0.99 times the allowed distance. Example: momentum 2 at distance
            // 5 gives 7, limited to 4.95; with no hit the distance defaults to 5.
            var freeSpeed = _wheelSpeed * 0.7f * Mathf.Clamp(distanceToFixPoint, 0.01f, 5f);

            var maxSpeed = Mathf.Sign(freeSpeed) * Mathf.Min(0.99f * distanceToFixPoint,
                Mathf.Abs(freeSpeed));
            return moveDirection * maxSpeed;
        }

        
        private void HandleOrbit()
        {
            // A pending position reset becomes the new orbit point rather than a camera position.
            if (_resettingPos)
            {
                _currentOrbitPoint = _resetTargetPosition;
                _resettingPos = false;
            }


            //if we are rotating aroung a transform (given via the CameraViewPointObject prefab through the setter functions) then, we compose the point out of that point plus the renderer islands bounds center pos
            if (_currentOrbitTarget != null)
            {
                // Transform targets move, so the point is refreshed every frame.
                _currentOrbitPoint = _currentOrbitTarget.position;
                _centerTargetOrbiting = true;
                // On entry from Free, the current camera distance is kept, and the angles and
                // distance smoother are reinitialized to match the current view.
                if (_lastType != _controlType)
                {
                    if (_lastType == CameraControlType.Free)
                    {
                        _currentOrbitDistance = (Cam.transform.position - _currentOrbitPoint).magnitude;
                    }

                    ResetOrbitRotations();
                    _orbitalDistanceSmoother.reset(_currentOrbitDistance);
                }
            }
            else
            {
                //else we are setting _currentOrbitPoint during runtime via raycasts

                if ((_revitMode == false && _mouseInputData.RightMB.Down) ||
                    (_revitMode && _mouseInputData.MiddleMB.Down) ||
                    _lastType != _controlType)
                {
                    //change the setting depeding what was the change
                    Ray ray = _useCursorSetTargetPoint
                        ? Cam.ScreenPointToRay(_mouseInputData.CursorPosition)
                        : new Ray(Cam.transform.position, Cam.transform.forward);


                    // On a click or on entry, the orbit point is picked by a raycast of up to 1000
                    // units against the Inspection and WalkableUGC layers, and the distance is
                    // updated to that hit.
                    if (RaycastWrapper.Raycast(ray, out RaycastHit hit, 1000,
                            LayerMask.GetMask("Inspection", "WalkableUGC")))
                    {
                        //if a physics object has been hit in "real" orbiting then
                        _currentOrbitPoint = hit.point;
                        _currentOrbitDistance = (Cam.transform.position - _currentOrbitPoint).magnitude;
                    }
                    else
                    {
                        // On a miss, the point is placed along the ray at the previous orbit
                        // distance.
                        _currentOrbitPoint = ray.GetPoint(_currentOrbitDistance);
                    }

                    if (_indicator == null)
                    {
                        _indicator = Instantiate(_orbitPrefab);
                    }

                    _indicator.SetActive(true);

                    // The indicator is scaled to 0.1 in the welcome room, matching its smaller
                    // scale.
                    float indicatorScale = _user.InWelcomeRoom ? 0.1f : 1f;
                    _indicator.transform.localScale = new Vector3(indicatorScale, indicatorScale, indicatorScale);
                    _indicator.transform.position = _currentOrbitPoint;
                }

                // Point orbits stop here; the rest of the method applies only to transform
                // targets.
                HandlePointOrbiting();
                return;
            }


            #region Orbital end

            // Transform-target orbits are capped at this distance.
            float maxOrbitDistance = 4.25f; 

            //some magic numbers

            //change distance when orbiting
            float wheelSpeedTest = (_touchZoomActive ? _touchZoomMagnitude/5f/_touchZoomDivider*_touchZoomSpeed : _mouseInputData.WheelAxis);
            
            // Scrolling forward shortens the distance; pinch input is divided by 5 and by
            // _touchZoomDivider first. The result is clamped to 0 to 4.25.
            float newCurrentOrbitDistance =
                _currentOrbitDistance - wheelSpeedTest * _orbitZoomSpeed * Time.deltaTime;
            
            _currentOrbitDistance = Mathf.Clamp(newCurrentOrbitDistance, 0, maxOrbitDistance);

            float x = 0, y = 0;
            float lookaroundMultiplier = 1.5f;
            //arrow orbiting alternative
            
            if (Input.GetKey(KeyCode.UpArrow))
            {
                // Arrow-key look is 1.5 times faster here than in Free mode.
                y = -lookaroundspeed * Time.deltaTime * _freeVerticalRotSpeed * lookaroundMultiplier;
            }
            if (Input.GetKey(KeyCode.DownArrow))
            {
                y = lookaroundspeed * Time.deltaTime * _freeVerticalRotSpeed * lookaroundMultiplier;
            }
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                x = -lookaroundspeed * Time.deltaTime * _freeHorizontalRotSpeed * lookaroundMultiplier;
            }
            if (Input.GetKey(KeyCode.RightArrow))
            {
                x = lookaroundspeed * Time.deltaTime * _freeHorizontalRotSpeed * lookaroundMultiplier;
            }

            // Around the own avatar a double right-click teleports the walker; around other
            // targets, movement keys only show a notice.
            if (_currentOrbitTarget == _user.ThirdPersonAvatar.orbitTarget)
            {
                TeleportCheck();
            }
            else
            {
                if (Input.GetKey(KeyCode.W) ||
                    Input.GetKey(KeyCode.A) ||
                    Input.GetKey(KeyCode.S) ||
                    Input.GetKey(KeyCode.D) ||
                    Input.GetKey(KeyCode.Q) ||
                    Input.GetKey(KeyCode.E))
                {
                    DialogueController.KBInstance.CallDialogue($"Movement is disabled in {(_controlType==CameraControlType.Orbit ? "orbit":"mirror" )} mode",1f);
                }
            }

            // Dragging switches to the short orbit smoothing times; releasing restores the
            // defaults.
            if (_mouseInputData.RightMB.Hold  ||  Input.touches.Length==2 && _touchZoomActive ==false)
            {
                _posSmoothTime = _orbitPosSmoothTime;
                _rotSmoothTime = _orbitRotSmoothTime;
                _YSmoothTime = _orbitYSmoothTime;

                if (Input.touches.Length!=2)
                {
                    x = _mouseInputData.MouseAxes.x * 0.016f * _orbitHorizontalRotSpeed;
                    y = -_mouseInputData.MouseAxes.y * 0.016f * _orbitVerticalRotSpeed;
                    if (_mouseInputData.MouseAxes.magnitude > _mouseAxisThreshHold)
                    {
                        CursorSpriteManager.Instance.currentSpriteMode = _centerTargetOrbiting
                            ? CURSORSPRITE.ROTATING
                            : CURSORSPRITE.ORBITING;
                    }

                }
                else
                {
                    // Touch yaw is negated here compared with Free mode, so dragging moves the
                    // camera around the target the opposite way.
                    x = -1f*Input.touches[0].deltaPosition.x * _orbitHorizontalRotSpeed * 0.001f*_touchRotSpeed ;
                    y = -1f*Input.touches[0].deltaPosition.y * _orbitVerticalRotSpeed * 0.001f*_touchRotSpeed;
                }
            }
            else
            {
                _posSmoothTime = _defaultPosSmoothTime;
                _rotSmoothTime = _defaultRotSmoothTime;
                _YSmoothTime = _defaultYSmoothTime;
                CursorSpriteManager.Instance.currentSpriteMode = CURSORSPRITE.NORMAL;
            }

            y *= _verticalInversionMultiplier;

            // Both angle pairs receive the same delta, so the camera circles the point and turns
            // to keep it in view.
            UpdateRotation(ref _xRotSelf, ref _yRotSelf, x, y);
            UpdateRotation(ref _xRotAroundTarget, ref _yRotAroundTarget, x, y);
            _targetRotation = Quaternion.Euler(_yRotSelf,_xRotSelf, 0f);
            // Camera position on a sphere around the point: the point plus the around-target
            // rotation applied to -forward, scaled by the distance.
            _targetPosition = _currentOrbitPoint +
                              Quaternion.Euler(_yRotAroundTarget, _xRotAroundTarget, 0) *
                              -Vector3.forward.normalized * _currentOrbitDistance;

            float targetDistance = _currentOrbitDistance;
            // Advanced every frame so its value tracks the target distance even while clipping is
            // inactive.
            float distanceSmoothed =
                _orbitalDistanceSmoother.smooth(targetDistance, Time.deltaTime, _posSmoothTime, 1f, 0.004f);

            // Casts from the orbit point toward the camera; on a hit the distance is pulled in by
            // _orbitMargin, never below zero.
            if (_ignoreMaskOrbiting == false &&
                RaycastWrapper.LineCastWithTolerance(_currentOrbitPoint, _targetPosition, _orbitMargin, out RaycastHit h,
                    _orbitCamLayerMask, 0.14f)) //check for clipping margin
                targetDistance = Mathf.Max(h.distance - _orbitMargin, 0f);

            // Rebuilt with the clipped distance, so the earlier unclipped position is only used
            // for the linecast.
            _targetPosition = _currentOrbitPoint +
                              Quaternion.Euler(_yRotAroundTarget, _xRotAroundTarget, 0) *
                              -Vector3.forward.normalized * targetDistance;

            // When clipping has collapsed the distance, position smoothing is shortened by the
            // smoothed distance. Example: 0.3 gives a factor of 0.31, so 0.1 s becomes 0.031 s.
            if (MathExtension.AlmostEquals(targetDistance, 0, 0.001f))
            {
                _posSmoothTime *= Mathf.Clamp01(distanceSmoothed + 0.01f);
            }
        }

        #endregion
        
        private void HandlePointOrbiting() {

            // Mouse deltas are accumulated every frame of the point orbit. The mode ends when the
            // orbit button is released, so this only runs while it is held.
            _orbitStartAngle.x += _mouseInputData.MouseAxes.x  * _orbitHorizontalRotSpeed *0.016f;
            _orbitStartAngle.y -= _mouseInputData.MouseAxes.y  * _orbitVerticalRotSpeed  *0.016f * _verticalInversionMultiplier;
        
            _orbitStartAngle.y = ClampYAngle( _orbitStartAngle.y,-75,75);
        
        
            _orbitCurrentAngle.x = _orbitStartAngle.x;
            _orbitCurrentAngle.y = _orbitStartAngle.y;
        
        
            CursorSpriteManager.Instance.currentSpriteMode = CURSORSPRITE.ORBITING;
            
        
        
            Vector3 axisRotatePos = _indicator.transform.position;
        
            // Only the change since the last frame is applied, because RotateAround acts on the
            // helper's current pose.
            Vector2 axisDifference = _orbitCurrentAngle - _orbitLastAngle;
        
            // Yaw turns around world up through the indicator, and pitch around the helper's own
            // right axis, keeping the horizon level.
            _orbitPointTarget.transform.RotateAround(axisRotatePos,Vector3.up,axisDifference.x);
            _orbitPointTarget.transform.RotateAround(axisRotatePos,_orbitPointTarget.transform.right,axisDifference.y);
        
        
            _orbitLastAngle.x = _orbitStartAngle.x;
            _orbitLastAngle.y = _orbitStartAngle.y;
        
            var targetTransform = _indicator.transform;
            float distanceToTarget = Vector3.Distance(targetTransform.position, _orbitPointTarget.transform.position);
        
            bool isInWelcomeRoom = _user.InWelcomeRoom;
            Vector3 zoomInput = HandleZoom(false,_touchZoomActive);
            float zoomSpeed = isInWelcomeRoom ? 0.05f : 0.05f;
            // With focus zoom off, the zoom vector runs along the camera forward, so the dot
            // product gives its sign. The result is a fraction of the remaining distance, clamped
            // to ±0.25 per frame.
            float zoom = zoomInput.magnitude * Vector3.Dot(zoomInput, Cam.transform.forward) *
                         Time.deltaTime * zoomSpeed;
            zoom = Mathf.Clamp(zoom,-0.25f,0.25f);
            float maxDistance = 100; //clamp it, to not fling far
            // Positive values move toward the point by that fraction of the gap, so 0.25 closes a
            // quarter of it; negative values move away. Beyond 100 units only approaching is
            // allowed.
            if (distanceToTarget + zoom < maxDistance ||  (distanceToTarget+zoom >maxDistance && zoom>0))
            {
                 _orbitPointTarget.transform.position = _orbitPointTarget.transform.position +
                                                       (targetTransform.position - _orbitPointTarget.transform.position) * zoom;
            }

            // Self angles follow the camera, so returning to Free continues from the orbited view.
            _xRotSelf = Cam.transform.rotation.eulerAngles.y;
            _yRotSelf = Cam.transform.rotation.eulerAngles.x;
            _targetPosition = _orbitPointTarget.transform.position;
            _targetRotation = _orbitPointTarget.transform.rotation;
        }

        private void HandlePanning(bool touch=false)
        {
            CursorSpriteManager.Instance.currentSpriteMode = CURSORSPRITE.PANNING;

            RaycastHit hit;
            _pointer.GetRaycastHit(out hit, overrideMask: _orbitCamLayerMask);

            // Panning always drops a follow target.
            if (_currentOrbitTarget != null)
            {
                SetTransformTarget(null);
            }


    
            // The first frame of a drag captures the grabbed point and plane; later frames only
            // compute offsets from that capture.
            if (_precisePanOnce == false) //init variables for precise panning
            {
                //reset position and rotation to where the user is currently at
                if (_resettingPos)
                {
                    //position
                    _targetPosition = Cam.transform.position;
                    _positionSmoother.reset( _targetPosition);
                    _resettingPos = false;
                }

                _posSmoothTime = _panningPosSmoothTime;
                _rotSmoothTime = _panningRotSmoothTime;
                _YSmoothTime = _panningYSmoothTime;
                _resettingPos = false;

                //find the point we initially do the panning it (where the mouse first has been pressed)
                if (hit.collider == null)
                {
                    // On a miss, a point 20 units ahead is grabbed instead.
                    _panningPos = Cam.transform.position + Cam.transform.forward * 20;
                }
                else
                {
                    _panningPos = hit.point;
                }

                _panningNorm = Cam.transform.forward * -1;


                //cache some fields for better performance
                _cameraPanInverse = Cam.projectionMatrix.inverse;
                // The plane passes through the camera target and faces back along the view, so the
                // grabbed point's depth is its signed distance to that plane.
                _targetPositionAtDragStart = _targetPosition;
                var panningPlane = new Plane(_panningNorm, _targetPositionAtDragStart);
                _cameraPanDepth = panningPlane.GetDistanceToPoint(_panningPos);
                _panOffsetAtDragStart = GetPanOffset(touch);
                _precisePanOnce = true;
            }
            else //else we are already benning the panning logic
            {
                //handles precise panning 
                var panOffsetChangeForThisFrame = GetPanOffset(touch) - _panOffsetAtDragStart;
                // The camera moves opposite to the cursor's offset on the grabbed point's plane,
                // so that point stays under the cursor.
                _targetPosition = _targetPositionAtDragStart -
                                  panOffsetChangeForThisFrame.x * Cam.transform.right -
                                  panOffsetChangeForThisFrame.y * Cam.transform.up;
            }
        }

        private Vector2 GetPanOffset(bool touch=false)
        {
            // In pan touch mode the first touch acts as the cursor.
            Vector2 mp =  touch ? new Vector2(Input.touches[0].position.x, Input.touches[0].position.y):new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            // Converts pixels to the -1..1 range: the screen center gives (0, 0) and the left edge
            // gives x = -1.
            mp = new Vector2(-1f + 2f * mp.x / Cam.pixelWidth, -1f + 2f * mp.y / Cam.pixelHeight);
            var direction = _cameraPanInverse
                .MultiplyPoint(new Vector4(mp.x, mp.y, 0, 1))
                .normalized;

            // Scaling by depth over direction z turns the view ray into x and y offsets at the
            // grabbed point's depth, by similar triangles.
            var ret = new Vector2(direction.x * _cameraPanDepth / direction.z,
                direction.y * _cameraPanDepth / direction.z);
            return ret;
        }

        /// <summary>
        /// Shared by both orbit angle pairs, so their pitch limits stay identical.
        /// </summary>
        private void UpdateRotation(ref float x, ref float y, float dx, float dy)
        {
            x += dx;
            y += dy;
            y = ClampYAngle(y, _minVerticalAngle, _maxVerticalAngle);
        }


        public static float ClampYAngle(float a, float min, float max)
        {
            // Brings angles into a signed range before clamping. Examples: 370 gives 10, -400
            // gives -40, 300 gives -60, and 80 clamps to 75 with the default limits.
            if (a > 360)
                a -= 360;

            if (a < -360)
                a += 360;

            if (a > 270)
                a -= 360;

            if (a > max)
                a = max;

            if (a < min)
                a = min;

            return a;
        }

       

        private void FitToScreenUpdate()
        {
            if ((Input.GetKeyDown(KeyCode.PageDown) || Input.GetKeyDown(KeyCode.PageUp)) )
            {
                float scaleMultiplier = 1;
                Bounds? bounds = null;
                // PageDown with a selection frames that element; PageUp, or no selection (ids 0
                // and -1), frames the whole scene at a much smaller multiplier.
                if (_user.SelectedElementId != 0 && _user.SelectedElementId != -1 && !Input.GetKeyDown(KeyCode.PageUp))
                {
                    scaleMultiplier = !_user.InWelcomeRoom ? 1 : 2;
          
                    //we get the bounding box of the (first filtered) object and handle it the same as the normal one
                    if (BIMManager.TryGetGameObjectsFromElementID(_user.SelectedElementId, out List<GameObject> gos))
                    {
                        // The bounds cover the first child renderer under each object's parent.
                        for (int i = 0; i < gos.Count; i++)
                        {
                            if (i == 0)
                            {
                                bounds = gos[i].transform.parent.GetComponentInChildren<Renderer>().bounds;
                            }
                            else
                            {
                                Bounds encapsulated = bounds.Value;
                                encapsulated.Encapsulate(gos[i].transform.parent.GetComponentInChildren<Renderer>()
                                    .bounds);
                                bounds = encapsulated;
                            }
                        }
                    }
                }
                else
                {
                    scaleMultiplier = !_user.InWelcomeRoom ? 0.1f : 0.01f;
                    bounds = BIMManager.Instance.SceneBound;
                }

                if (bounds == null)
                    return;

                print(bounds.Value.size);
                // Distance that fits the largest side in a view of this field of view, plus half
                // the side. Example: a 60-degree FOV gives 2 * tan 30 ≈ 1.155, so a 2-unit element
                // at multiplier 1 gives 1.73 + 1 = 2.73.
                Vector3 size = bounds.Value.max - bounds.Value.min;
                float maxDimension = Mathf.Max(size.x, size.y, size.z);
                    // Calculate frustum height at the distance of the object
                    float frustumHeightAtDistance = 2.0f * Mathf.Tan(.5f * Cam.fieldOfView * Mathf.Deg2Rad);

                    // Calculate the distance required to fit the object
                    float newDistance = scaleMultiplier * maxDimension / frustumHeightAtDistance;

                    // The camera keeps its orientation and moves back along its current forward
                    // from the bounds center; the position smoother is reset at the new target.
                    newDistance += 0.5f*maxDimension;
                    // Update the camera position
                    _targetPosition = bounds.Value.center - newDistance * Cam.transform.forward;
                    _positionSmoother.reset(_targetPosition);
                    
            }
        }
        
        public void InitiateThirdPerson(Transform target)
        {
            float thirdPersonNudge = 2f;
            // Snaps the camera 2 behind and 0.2 above the target before orbiting. Because
            // _lastType is still Free, HandleOrbit then measures a starting distance of about
            // 2.01.
            Instance.ResetPosition((target.position-target.forward*thirdPersonNudge)+target.up*0.2f,false);
            Cam.transform.LookAt(target);
            // The avatar gets the same mouse data instance, so both read one set of button states.
            _user.ThirdPersonAvatar._inputData = _mouseInputData;
            _controlType = CameraControlType.Orbit;
            _centerTargetOrbiting = true;
            _currentOrbitTarget = target;
            _useCursorSetTargetPoint = false;
            _ignoreMaskOrbiting = false;
        }

        public void DisableThirdPerson()
        {
            // Returns to Free with the same flag values HandleControlType uses when a point orbit
            // ends.
            _controlType = CameraControlType.Free;
            _centerTargetOrbiting = true;
            _currentOrbitTarget = null;
            _useCursorSetTargetPoint = false;
            _ignoreMaskOrbiting = false;
        }

        public void ClampToRoom()
        {
            // Keeps the target inside the room box, inset by the near clip plane plus 0.05.
            // Example: an x extent of 5 with a near clip of 0.1 limits x to ±4.85.
            _targetPosition = new Vector3(
                Mathf.Clamp(_targetPosition.x,
                    -ModelViewRoom.RoomExtend().x + Cam.nearClipPlane + 0.05f,
                    ModelViewRoom.RoomExtend().x - Cam.nearClipPlane - 0.05f),
                Mathf.Clamp(_targetPosition.y,
                    0 + Cam.nearClipPlane + 0.05f,
                    ModelViewRoom.RoomExtend().y - Cam.nearClipPlane - 0.05f),
                Mathf.Clamp(_targetPosition.z,
                    -ModelViewRoom.RoomExtend().z + Cam.nearClipPlane + 0.05f,
                    ModelViewRoom.RoomExtend().z - Cam.nearClipPlane - 0.05f));
        }

        private bool GetTouchZoom(out float change)
        {
            float _touchZoomSpeed = 1f;

            // Distance of 2 fingers, minus the movement of deltaMovements makes out previous "2 finger distance". Then compare them with the camera. 
            
            change = 0;
            if (Input.touches.Length == 2)
            {
                Vector2[] deltaMovements = new[] { Input.touches[0].deltaPosition, Input.touches[1].deltaPosition };
                TouchPhase[] phases = new[] { Input.touches[0].phase, Input.touches[1].phase };
                
                // One finger moving while the other rests counts as a pinch. The size is the
                // moving finger's delta, and the sign shows whether the fingers moved apart or
                // together.
                if (phases[0]==TouchPhase.Moved && phases[1] == TouchPhase.Stationary)
                {
                    
                    //get the increment magnitude with the deltamovement of the moving finger
                    change = Mathf.Abs(deltaMovements[0].magnitude) * _touchZoomSpeed;
                    //get which direction was the moving finger moving towards
                    float oldDistance = Vector2.Distance((Input.touches[0].position - deltaMovements[0]),
                        Input.touches[1].position);
                    float newDistance = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);
                    
                    //so we get if we moved them towards eachother or away 
                    change *= Mathf.Sign(newDistance - oldDistance);
                    
                    return true;
                }
                if (phases[1] == TouchPhase.Moved && phases[0] == TouchPhase.Stationary)
                {
                    //get the increment magnitude with the deltamovement of the moving finger
                    change = Mathf.Abs(deltaMovements[1].magnitude) * _touchZoomSpeed;
                    //get which direction was the moving finger moving towards
                    float oldDistance = Vector2.Distance((Input.touches[1].position - deltaMovements[1]),
                        Input.touches[0].position);
                    float newDistance = Vector2.Distance(Input.touches[1].position, Input.touches[0].position);
                    
                    //so we get if we moved them towards eachother or away 
                    change *= Mathf.Sign(newDistance - oldDistance);
                    
                    return true;
                }

                // Both fingers moving in opposing directions count as a pinch sized by the change
                // in their distance. Fingers moving the same way return false and are used for
                // rotation instead.
                if (phases[0] == TouchPhase.Moved && phases[1] == TouchPhase.Moved && Vector2.Dot(deltaMovements[0], deltaMovements[1]) < 0) //if both fingers are regitered as moving, but going into the diffrent directions (so it wont count as a scroll or a single finger movement)
                {
                    Vector2[] touchLastTurnLocations =
                        new[]
                        {
                            Input.touches[0].position - deltaMovements[0],
                            Input.touches[1].position - deltaMovements[1]
                        };
                    
                    float oldDistance = Vector2.Distance(touchLastTurnLocations[0],touchLastTurnLocations[1]);
                    float newDistance = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);
                    
                    change = (newDistance - oldDistance) * _touchZoomSpeed;
                    return true;
                }
            }

            return false;
        }
        
        #region Follow VR
        /// <summary>
        /// Called by the Awake subscription when VR following turns off, and by other code
        /// directly.
        /// </summary>
        public void StopFollowingVR()
        {
            SetTransformTarget(null);
            ChangeControlType(CameraControlType.Free);
            DialogueController.KBInstance.CallDialogue("Assistant now moves independently.",2f);
            User.LocalInstance.FollowingId = "";
        }  

        public void StartFollowingVR()
        {
            // Orbits the local XR rig's eye. Nothing happens when that transform is missing.
            Transform followTarget = User.LocalInstance.XRRig.Eye;
            if (followTarget != null)
            {
                Instance.SetTransformTarget(followTarget);
                User.LocalInstance.FollowingId = followTarget.GetComponentInParent<User>().UserId;
                Instance.ChangeControlType(CameraControlType.Orbit);
                DialogueController.KBInstance.CallDialogue("Assistant now orbits around \n"+followTarget.GetComponentInParent<User>().RxUserName.Value+"'s VR device.",2f);
            }
        }
        #endregion
    }
}
