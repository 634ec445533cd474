/*
 * Drives one user's XR avatar rig: for the local user it reads headset and controller poses, moves
 * the rig by joystick flight, smoothed teleport or walk mode, and sends visibility, flying and
 * presence flags over the network; for remote users it applies those flags and hides the rig when
 * that user is in another room. Update is the per-frame entry point and calls the movement, input,
 * pose and shadow steps in a fixed order, only for the owning instance. Camera-distance fading
 * runs for every instance. Several smoothers hold state across frames, so their reset calls set
 * where each new motion starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.XR;
using WelmeTor.UnityApp.Network;
using WelmeTor.UnityApp.UI;

namespace WelmeTor.UnityApp
{
    /// <summary>
    /// The local instance writes state with SyncValue under the KEY_ constants, and remote copies
    /// read it back under the same keys in OnRemoteReceiveUpdate. Only the owning instance changes
    /// the rig's transform.
    /// </summary>
    public class XRUserRigController : VRCNetBehaviour
    {
        /// <summary>
        /// The parent User is cached here, before Start, because Start and Update read its name,
        /// device, camera and room flags.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _user = GetComponentInParent<User>();
        }

        protected override void Start()
        {
            // Remote avatars put the name text on a separate layer and hide the left-hand canvas,
            // so another user's wrist UI is not shown.
            if (!IsMine())
            {
                VRCGOUtil.ChangeLayerRecur(NameTag.transform.Find("Name"),
                    LayerMask.NameToLayer("UserNameOther"));
                leftHandCanvas.alpha = 0f;
            }

            _user.RxUserName
                .DistinctUntilChanged()
                .Subscribe(a =>
                {
                    // Includes inactive children, so the label is set even while the name tag is
                    // hidden.
                    NameTag.GetComponentInChildren<TextMeshPro>(true).text = a;
                })
                .AddTo(this);

            // Runs for local and remote avatars alike, so everyone sees controller models that
            // match the owner's device.
            SetXRDeviceModel(_user.DeviceName);

            if (IsMine())
            {
                // Registers this rig's pointer origin and XR camera with the UI event system.
                // OnDestroy undoes this with ClearRegistration.
                XRUIManager.AddXRtoEventSystem(GetComponentInChildren<PointerManager>(true).Origin, _user.XRCam, KeyCode.JoystickButton15);

                // Only canvases on the UI layer, inactive ones included, are made usable by the XR
                // pointer.
                XRUIManager.AddXRtoCanvas(GetComponentsInChildren<Canvas>(true)
                    .Where(x => x.gameObject.layer == LayerMask.NameToLayer("UI"))
                    .ToArray());

                // The local user's own neck, body and name tag go on self layers, separate from
                // how other users' avatars are layered.
                VRCGOUtil.ChangeLayerRecur(Neck.Find("Model"), LayerMask.NameToLayer("UserModel"));
                VRCGOUtil.ChangeLayerRecur(Body.Find("Model"), LayerMask.NameToLayer("UserModel"));
                VRCGOUtil.ChangeLayerRecur(NameTag.Find("Name"), LayerMask.NameToLayer("UserNameSelf"));

                // The XR camera's far clip plane follows the ViewDistance setting for as long as
                // this component exists.
                ReactiveStruct.GetGlobalDict("VRUI")
                    .GetValueAsObservable<float>("ViewDistance")
                    .Subscribe(x =>
                    {
                        _user.XRCam.farClipPlane = x;
                    })
                    .AddTo(this);

                // Also assigned directly from the current value, so the camera starts at the
                // configured distance.
                _user.XRCam.farClipPlane = ReactiveStruct.GetGlobalValue<float>("VRUI", "ViewDistance");
            }

            // Base Start runs last, after layers, subscriptions and registrations are in place.
            base.Start();
        }

        protected override void OnDestroy()
        {
            if (IsMine())
            {
                // Only the owner registered XR input in Start, so only the owner clears it.
                XRUIManager.ClearRegistration();
            }

            base.OnDestroy();
        }

        private void Update()
        {
            if (IsMine())
            {
                // XR counts as present only when a device reports a user and the DisableVR
                // keyboard setting is off.
                bool XRUserPresent = (XRDeviceManager.XRUserPresent() && !ReactiveStruct.GetGlobalValue<bool>("KBUI", "DisableVR"));
                // Presence is sent and the wrist canvas toggled only on a change, not every frame.
                if (XRUserPresence != XRUserPresent)
                {
                    XRUserPresence = XRUserPresent;
                    this.SyncValue(KEY_XRUSER_PRESENT, XRUserPresence);
                    leftHandCanvas.alpha = XRUserPresence ? 1 : 0;
                }

                // The local camera is switched on or off to match presence, so with presence false
                // the XR camera stops rendering.
                if (User.LocalInstance.XRCam.enabled != XRUserPresence)
                {
                    User.LocalInstance.XRCam.enabled = XRUserPresence;
                }
                
                // Order matters: teleport runs first, and both flight and controller keys return
                // early while a teleport is in progress.
                HandleTeleport();

                HandleFlying();

                HandleControllerKeys();

                // SyncRig runs after movement so hand and head poses are laid out on the rig's
                // position for this frame.
                SyncRig();

                HandleShadows();
            }
            else
            {
                // A remote avatar is shown only when it and the local user are in the same room,
                // either both in the welcome room or both outside it.
                var isDifferentRoom = (_user.InWelcomeRoom != User.LocalInstance.InWelcomeRoom);
                RigHolder.gameObject.SetActive(!isDifferentRoom);
            }

            // Runs for every avatar, local or remote, since fading depends on the desktop camera
            // rather than on ownership.
            HandleFadeOut();
        }

        [HeaderAttribute("Teleport")]
        [SerializeField]
        private float _minDistanceDiffForTeleport;

        [SerializeField]
        private bool _isTeleporting;

        /// <summary>
        /// Set by TeleportTo, then read each frame by HandleTeleport until the smoother finishes.
        /// </summary>
        [SerializeField]
        private Vector3 _teleportTargetPos;
        public bool IsTeleporting
        {
            get { return _isTeleporting; }
            private set { _isTeleporting = value; }
        }

        /// <summary>
        /// Starts a smoothed move rather than jumping. The smoother is reset to the current
        /// position so the glide starts here, and HandleTeleport advances it each frame. Ignored on
        /// remote copies and while flying.
        /// </summary>
        public void TeleportTo(Vector3 rigDestination)
        {
            if (!IsMine()) { return; }

            if (IsFlying) { return; }

            if ((transform.position - rigDestination).magnitude > _minDistanceDiffForTeleport)
            {
                _teleportPositionSmoother.reset(transform.position);

                _teleportTargetPos = rigDestination;

                IsTeleporting = true;
            }
        }

        /// <summary>
        /// Turns the rig only about the vertical axis, by the yaw difference between the target and
        /// the eye. Example: eye yaw 30 and target yaw 90 give +60. With eye 350 and target 10 the
        /// difference is -340, which is the same turn as +20.
        /// </summary>
        public void OrientTo(Quaternion orientation)
        {
            if (!IsMine()) { return; }

            if (IsFlying) { return; }

            var lookat = orientation.eulerAngles - Eye.eulerAngles;
            var rotation = new Vector3(0, lookat.y, 0);
            transform.eulerAngles += rotation;
        }

        [HeaderAttribute("FlyMode")]
        [SerializeField]
        private Transform _forwardVectorOf;

        [SerializeField]
        private bool _isFlying;

        /// <summary>
        /// Degrees. Move directions whose vertical part is below sin of this angle are flattened to
        /// horizontal; see VerticalCollapse.
        /// </summary>
        [SerializeField]
        private float _verticalCollapseAngle;

        public bool IsFlying
        {
            get { return _isFlying; }
            private set { _isFlying = value; }
        }

        /// <summary>
        /// True on a frame when the movement input is active. HandleFlying recomputes it every
        /// frame.
        /// </summary>
        private bool _hoverOverMove;

        /// <summary>
        /// Picks a rig position for a target point on a surface with the given normal. Upward
        /// normals lift the rig by the head's height above the rig. Near-vertical walls (|normal.y|
        /// &lt;= 0.1) push the point out by minDistance and raise it. Downward normals lower it by
        /// 0.2. Example for a wall: normal (1,0,0), minDistance 0.5 and head height 1.6 give offset
        /// (0.5,0,0). If the floor is hit 0.4 below, the offset gets +1.2 in y.
        /// </summary>
        public Vector3 FitRig(Vector3 desirePos, Vector3 normal, float minDistance)
        {
            Vector3 rigDestination = desirePos;
            Vector3 headlocalpos = HeadLocalPos();
            Vector3 addNormalOffset = new Vector3(0, headlocalpos.y, 0);

            if (Mathf.Abs(normal.y) <= 0.1f)
            {
                addNormalOffset = normal * minDistance;
                RaycastHit hitdown;
                RaycastWrapper.Raycast(desirePos + addNormalOffset, Vector3.down,
                    out hitdown, 1000f, LayerMask.GetMask("Inspection", "WalkableUGC"));
                // If the floor is farther below than the head height, the lift is capped at the
                // head height. Otherwise it is the head height minus the floor distance.
                addNormalOffset +=
                    Vector3.up * (hitdown.distance > headlocalpos.y ? headlocalpos.y : (headlocalpos.y - hitdown.distance));

            }
            if (normal.y < -0.1f)
            {
                addNormalOffset = Vector3.down * 0.2f;
            }
            rigDestination += addNormalOffset;

            return rigDestination;
        }

        /// <summary>
        /// The eye's offset from the rig origin in world space. Rig position plus this gives the
        /// eye position.
        /// </summary>
        public Vector3 HeadLocalPos()
        {
            return Eye.position - transform.position;
        }

        /// <summary>
        /// Inverse of HeadLocalPos: the rig position that puts the eye at headPos.
        /// </summary>
        public Vector3 GetPosFromHeadPos(Vector3 headPos)
        {
            return headPos - HeadLocalPos();
        }

        /// <summary>
        /// Matches lower-case substrings of the device name against each child model name under the
        /// hand's Model node. Every match is enabled and every other child disabled. If nothing
        /// matches, the child found by the fallback Find is enabled. The same rule is repeated for
        /// the left and right hands. Only the acer check does not lower-case the device name.
        /// </summary>
        private void SetXRDeviceModel(string device)
        {
            Transform LeftHandModel = LeftHand.transform.Find("Model");
            Transform RightHandModel = RightHand.transform.Find("Model");

            bool found = false;
            foreach (Transform device_model in LeftHandModel)
            {
                if (((device_model.gameObject.name.ToLower().Contains("vive"))
                   && (device.ToLower().Contains("vive"))
                   && (!device.ToLower().Contains("cosmos")))
                    ||
                    ((device_model.gameObject.name.ToLower().Contains("oculus"))
                    && ((device.ToLower().Contains("oculus")) || (device.ToLower().Contains("cosmos")))
                    ||
                    ((device_model.gameObject.name.ToLower().Contains("oculus"))
                    && ((device.ToLower().Contains("mix")) || (device.Contains("acer"))))))
                {
                    device_model.gameObject.SetActive(true);
                    found = true;
                }
                else
                {
                    device_model.gameObject.SetActive(false);
                }

            }
            if (found == false)
            {
                LeftHandModel.Find("Oculus").gameObject.SetActive(true);
            }

            found = false;
            foreach (Transform device_model in RightHandModel)
            {
                if (((device_model.gameObject.name.ToLower().Contains("vive"))
                   && (device.ToLower().Contains("vive"))
                   && (!device.ToLower().Contains("cosmos")))
                    ||
                    ((device_model.gameObject.name.ToLower().Contains("oculus"))
                    && ((device.ToLower().Contains("oculus")) || (device.ToLower().Contains("cosmos")))
                    ||
                    ((device_model.gameObject.name.ToLower().Contains("oculus"))
                    && ((device.ToLower().Contains("mix")) || (device.Contains("acer"))))))
                {
                    device_model.gameObject.SetActive(true);
                    found = true;
                }
                else
                {
                    device_model.gameObject.SetActive(false);
                }
            }
            if (found == false)
            {
                RightHandModel.Find("Oculus").gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Each frame moves the rig toward the target through the smoother, with 0.2 as the
        /// smoothing time argument. Once the smoother reports completion, it snaps exactly onto the
        /// target and clears IsTeleporting. That unblocks flight and controller keys.
        /// </summary>
        private void HandleTeleport()
        {
            if (!IsMine()) { return; }
            if (!IsTeleporting) { return; }
            float deltatime = Time.deltaTime;

            transform.position =
                _teleportPositionSmoother.smooth(_teleportTargetPos, deltatime, 0.2f);
            if (_teleportPositionSmoother.isSmoothComplete())
            {
                transform.position = _teleportTargetPos;
                IsTeleporting = false;
            }
        }

        /// <summary>
        /// Refilled by InputTracking.GetNodeStates each SyncRig call, so no new list is made per
        /// frame.
        /// </summary>
        private List<XRNodeState> _xRNodeStates = new List<XRNodeState>();
        private List<IDisposable> _networkSubs = new List<IDisposable>();

        private Vector3 _lastTargetDir = Vector3.zero;

        /// <summary>
        /// Also read by HandleShadows, which waits for this smoother to report completion before it
        /// asks for a shadow update.
        /// </summary>
        private RenderTools.PositionSmoother _teleportPositionSmoother = new RenderTools.PositionSmoother(2);
        private RenderTools.PositionSmoother _moveSpeedSmoother = new RenderTools.PositionSmoother(2);
        private RenderTools.PositionSmoother _targetDirSmoother = new RenderTools.PositionSmoother(2);
        private RenderTools.ValueSmoother _hoverSmoother = new RenderTools.ValueSmoother(0.5f, 1, 0.004f, 2);
        private RenderTools.ValueSmoother _tunnelVisionFadeSmoother = new RenderTools.ValueSmoother(0.5f, 1, 0.004f, 2);
        /// <summary>
        /// Smooths the rig height in walk mode. It is reset to the current height whenever flying
        /// starts or stops.
        /// </summary>
        private RenderTools.ValueSmoother _smoother = new RenderTools.ValueSmoother(0.5f, 1, 0.004f, 2); // For preventing clipping while walking

        [SerializeField]
        private CanvasGroup leftHandCanvas;

        /// <summary>
        /// Toggles the global ShowSidePanel flag on a button press. Ignored while teleporting or
        /// while an annotation canvas is out.
        /// </summary>
        private void HandleControllerKeys()
        {
            if (!IsMine()) return;
            if (IsTeleporting) return;

            if (_annotatingCanvasOut)
                return;

            if (Input.GetKeyDown(KeyCode.JoystickButton2))
            {
                if (!User.LocalInstance.XRRig._annotatingCanvasOut)
                {
                    ReactiveStruct.SetGlobalValue("VRUI", "ShowSidePanel", !ReactiveStruct.GetGlobalValue<bool>("VRUI", "ShowSidePanel"));
                }
            }
        }

        /// <summary>
        /// Public so other code can suspend flight and controller keys while the annotation canvas
        /// is out.
        /// </summary>
        public bool _annotatingCanvasOut = false;

        [HeaderAttribute("WalkMode")]
        [SerializeField]
        private bool _walkmodeCollision;

        [SerializeField]
        private float _climbLimit;

        /// <summary>
        /// Reads the right stick, builds a smoothed velocity and moves the rig through FlyTo. It
        /// also drives the flying flag, the culling capsule and tunnel vision. Direction and speed
        /// are smoothed separately, so turning and speeding up ease in on their own.
        /// </summary>
        private void HandleFlying()
        {
            if (!IsMine()) { return; }

            if (IsTeleporting) return;

            if (_annotatingCanvasOut)
                return;

            if (_renderer == null) _renderer = WelmeTorRenderControl.GetGlobalInstance();

            float deltatime = Time.deltaTime;

            var joyvec = new Vector2(Input.GetAxis("Right Joy X"), Input.GetAxis("Right Joy Y"));

            // The device name decides the input style. A matching device moves only while a button
            // is held, straight along forward or back by the sign of the stick's y. Any other
            // device moves whenever the stick leaves its dead zone.
            var touchPadInputIsConnected = _user.DeviceName.ToLower().Contains("vive")
                    && !_user.DeviceName.ToLower().Contains("cosmos")
                    && !_user.DeviceName.ToLower().Contains("focus3");

            bool YpadCond = false;
            YpadCond = Input.GetKey(KeyCode.JoystickButton9);

            // Dead zone: for stick-style devices, a stick magnitude of 0.2 or less counts as no
            // input.
            _hoverOverMove = ((joyvec.magnitude > 0.2f) && (!touchPadInputIsConnected)) ||
                             (YpadCond && touchPadInputIsConnected);

            bool ZpadCond = false;

            bool _allowFly = _hoverOverMove || ZpadCond && !IsTeleporting;

            if (_hoverOverMove || ZpadCond)
            {
                Vector3 targetDir =
                    _hoverOverMove 
                        ? touchPadInputIsConnected
                            ? (_forwardVectorOf.forward * Mathf.Sign(joyvec.y)).normalized
                            : (_forwardVectorOf.forward * joyvec.y + _forwardVectorOf.right * joyvec.x).normalized
                        : Vector3.zero;
                // After collapsing, the direction is stored in _lastTargetDir, which holds the
                // last direction when input stops so the direction smoother has a steady target.
                targetDir = VerticalCollapse(targetDir, _verticalCollapseAngle);
                _lastTargetDir = targetDir;

                // Resets the direction smoother to the new direction whenever the hover smoother's
                // last value is zero.
                if (_hoverSmoother.getLastValue() == 0)
                {
                    _targetDirSmoother.reset(_lastTargetDir);
                }
            }

            Vector3 targetSmoothedDir =
                _targetDirSmoother.smooth(_lastTargetDir, deltatime, _smoothMovementDirTime, 0.08f);

            // A stick magnitude of 0.5 gives base speed. A full deflection of 1.0 gives twice base
            // speed, 6 m/s at the default 3.0. Touchpad devices ignore this and always use base
            // speed.
            float absoluteMoveSpeed = joyvec.magnitude / 0.5f;
            Vector3 targetSpeed = _allowFly 
                ? targetSmoothedDir * _baseSpeed * (!touchPadInputIsConnected ? absoluteMoveSpeed : 1f)
                : Vector3.zero;
            // The target speed is zero when movement is not allowed, so the rig slows to a stop
            // through this smoother instead of halting at once.
            Vector3 moveSpeed = _moveSpeedSmoother.smooth(targetSpeed, deltatime, _smoothMovementTime, 0.08f);
            float relativeMoveSpeed = moveSpeed.magnitude / _baseSpeed;

            _isForward = joyvec.y > 0;

            // IsFlying stays true until the smoothed speed reaches exactly zero, so flying covers
            // the slow-down as well.
            if (moveSpeed != Vector3.zero)
            {
                if (!IsFlying)
                {
                    IsFlying = true;

                    _smoother.reset(transform.position.y);

                    this.SyncValue(KEY_FLYING, IsFlying);
                }
                
                if (IsFlying)
                    FlyTo(transform.position + moveSpeed * deltatime);
            }
            else if (IsFlying)
            {
                IsFlying = false;

                _smoother.reset(transform.position.y);

                this.SyncValue(KEY_FLYING, IsFlying);

                // When flight ends while the local user is presenting, the eye pose is published
                // as the group destination and orientation session properties.
                if (User.LocalInstance.RxPresenting.Value)
                {
                    SessionManager.Instance.UpdateSessionProperty(SessionManager.KEY_GROUP_DESTINATION
                        , Eye.transform.position, false);

                    SessionManager.Instance.UpdateSessionProperty(SessionManager.KEY_GROUP_ORIENTATION
                        , Eye.transform.rotation, false);
                }
            }

            if (_useCullingBall)
            {
                // The capsule radius goes from the rest size toward the moving size with relative
                // speed, unclamped. With defaults at twice base speed the radius is 0.3 + 0.4*2 =
                // 1.1. The capsule stretches forward 0.4*2 = 0.8 from the attached transform.
                _renderer.CutCapsuleUsingShader(
                    Mathf.LerpUnclamped(_subtractionSphereSize, _subtractionSphereSizeMoving, relativeMoveSpeed),
                    _cullingBallAttachedTransform.position,
                    _cullingBallAttachedTransform.position +
                    _subtractionSphereStretch * relativeMoveSpeed * _cullingBallAttachedTransform.forward.normalized);
            }

            if (_useTunnelVision)
            {
                // The vignette amount eases toward 1 while movement is allowed and toward 0
                // otherwise.
                float vig_goal = _tunnelVisionFadeSmoother.smooth(
                    _allowFly ? 1f : 0f, deltatime, 
                    _tunnelVisionTransitionTime);

                _renderer.SetTunnelVisionAmount(vig_goal);
            }
        }

        private bool _isForward;
        private float _lastMovementTime = 0;
        private Vector3 previousUpdatePosition;
        private bool checkingForShadowUpdate = false;

        /// <summary>
        /// Example: angle 10 gives a = sin 10° ≈ 0.174. A direction with y 0.1 is flattened to
        /// horizontal and renormalized, while y 0.5 is kept. The angle is clamped to 0..90, so 0
        /// never flattens.
        /// </summary>
        private Vector3 VerticalCollapse(Vector3 input, float angle)
        {
            var a = Mathf.Sin(Mathf.Deg2Rad * Mathf.Clamp(angle,0,90));
            if (Mathf.Abs(input.y) < a)
                return new Vector3(input.x, 0f, input.z).normalized;
            return input;
        }

        [HeaderAttribute("Culling Ball Setting")]
        [SerializeField]
        private bool _useCullingBall;

        [SerializeField]
        private Transform _cullingBallAttachedTransform;

        [HeaderAttribute("Tunnel Vision Setting")]
        [SerializeField]
        private bool _useTunnelVision;

        private WelmeTorRenderControl _renderer;

        /// <summary>
        /// A move of more than 0.01 from the last settled position starts a real-time timer.
        /// Continued motion does not restart it. Once 0.3 s have passed, teleport smoothing is
        /// complete and the user is not flying, the renderer is asked to update around the eye and
        /// the settled position is stored.
        /// </summary>
        private void HandleShadows()
        {
            if (Vector3.Distance(transform.position, previousUpdatePosition) > 0.01f && checkingForShadowUpdate == false)
            {
                _lastMovementTime = Time.realtimeSinceStartup;
                checkingForShadowUpdate = true;
            }
            if (_lastMovementTime != 0 && Time.realtimeSinceStartup - _lastMovementTime > 0.3f && _teleportPositionSmoother.isSmoothComplete() && !_isFlying)
            {
                _lastMovementTime = 0;
                checkingForShadowUpdate = false;
                previousUpdatePosition = transform.position;

                WelmeTorRenderControl.GetGlobalInstance().NowIsAGoodTimeToUpdateIfNeeded(Eye.position);
            }
        }

        /// <summary>
        /// In walk mode outside the welcome room, dest is only used for its horizontal step: the
        /// height comes from downward floor rays, and the rig stays put if a wall blocks the step
        /// or too few rays hit. Otherwise the rig goes to dest as given. In the welcome room, the
        /// result is then clamped inside the room.
        /// </summary>
        private void FlyTo(Vector3 dest)
        {
            if (!IsMine()) { return; }

            Vector3 Destination = transform.position;

            if (ReactiveStruct.GetGlobalValue<bool>("VRUI", "WalkMode") && !_user.InWelcomeRoom && IsFlying)
            {
                // The horizontal target keeps the current height. The floor search below picks the
                // new height.
                Vector3 targetBodyPos = new Vector3(dest.x, transform.position.y, dest.z);
                Vector3 moveDir = targetBodyPos - transform.position;
                Vector3 moveDirXZ = moveDir.normalized;
                moveDirXZ.y = 0.0f;

                if (CollideWithWall(moveDirXZ) && _walkmodeCollision)
                {
                    return;
                }

                Vector3 proxyBodyPos, headProxyPos;
                // The body's horizontal offset inside the rig. Rays are cast from where the body
                // will be, and the offset is taken back off at the end.
                Vector3 originalBodyHeadPos = new Vector3(Body.transform.localPosition.x, 0, Body.transform.localPosition.z);
                proxyBodyPos = targetBodyPos + originalBodyHeadPos;
                headProxyPos = proxyBodyPos;

                Vector3 rightMoveDir =  Quaternion.AngleAxis(90, Vector3.up) * moveDirXZ;

                List<RaycastHit> raystotest = new List<RaycastHit>();
                RaycastHit frontray;
                if (RaycastWrapper.Raycast(headProxyPos + _climbLimit * Vector3.up,
                     Vector3.down, out frontray, float.PositiveInfinity,
                     LayerMask.GetMask("Inspection", "WalkableUGC")))
                    raystotest.Add(frontray);

                int raycount = 1; float raydist = 0.1f;
                foreach (var rayz in
                         RaycastWrapper.LineRayCast(headProxyPos + _climbLimit * Vector3.up,
                             Vector3.down, rightMoveDir, float.PositiveInfinity,
                        LayerMask.GetMask("Inspection", "WalkableUGC"), raycount, raydist))
                    raystotest.Add(rayz);
                foreach (var rayz in
                         RaycastWrapper.LineRayCast(headProxyPos + _climbLimit * Vector3.up,
                             Vector3.down, -rightMoveDir, float.PositiveInfinity,
                        LayerMask.GetMask("Inspection", "WalkableUGC"), raycount, raydist))
                    raystotest.Add(rayz);
                foreach (var rayz in
                         RaycastWrapper.LineRayCast(headProxyPos + _climbLimit * Vector3.up,
                             Vector3.down, moveDirXZ, float.PositiveInfinity,
                        LayerMask.GetMask("Inspection", "WalkableUGC"), raycount + 1, raydist / 2))
                    raystotest.Add(rayz);


                // Enough rays must hit floor or the move is dropped, so the user cannot walk off
                // an edge into empty space. Example: raycount 1 and climb limit 0.5 require at
                // least 2.5 hits, so 3.
                if (raystotest.Count >= 1f + raycount * 3 * _climbLimit)
                {
                    float smallestError = float.PositiveInfinity;
                    Vector3 smallestCorrection = Destination;

                    foreach (RaycastHit ray in raystotest)
                    {
                        // A hit at distance equal to the climb limit is floor at the current
                        // height. The hit closest to that distance wins, so level ground is
                        // preferred over steps and drops.
                        if (Mathf.Abs(ray.distance - _climbLimit) < smallestError)
                        {
                            smallestError = Mathf.Abs(ray.distance - _climbLimit);
                            smallestCorrection =
                            new Vector3(proxyBodyPos.x, ray.point.y, proxyBodyPos.z);
                        }
                    }

                    // Height changes above 0.05 are eased through _smoother over 0.3 s. Smaller
                    // ones are applied directly.
                    if (smallestError > 0.05f)
                    {
                        smallestCorrection.y = _smoother.smooth(smallestCorrection.y, Time.deltaTime, 0.3f);
                    }

                    Destination =
                        smallestCorrection -
                        new Vector3(Body.transform.localPosition.x, 0, Body.transform.localPosition.z);
                }
            }
            else
            {
                Destination = dest;
            }

            if (_user.InWelcomeRoom)
            {
                // Each axis is clamped so the eye, not the rig origin, stays inside ±RoomExtend
                // with a margin of the near clip plane plus 0.05. The eye's offset from the rig is
                // added back into each x and z bound. The lower y bound applies to the rig origin
                // itself.
                Destination = new Vector3(
                    Mathf.Clamp(Destination.x,
                        -ModelViewRoom.RoomExtend().x + transform.position.x - Eye.transform.position.x + _user.XRCam.nearClipPlane + 0.05f,
                        ModelViewRoom.RoomExtend().x - (Eye.transform.position.x - transform.position.x) - _user.XRCam.nearClipPlane - 0.05f),
                    Mathf.Clamp(Destination.y,
                        0 + _user.XRCam.nearClipPlane + 0.05f,
                        ModelViewRoom.RoomExtend().y - (Eye.transform.position.y - transform.position.y) - _user.XRCam.nearClipPlane - 0.05f),
                    Mathf.Clamp(Destination.z,
                        -ModelViewRoom.RoomExtend().z + transform.position.z - Eye.transform.position.z + _user.XRCam.nearClipPlane + 0.05f,
                        ModelViewRoom.RoomExtend().z - (Eye.transform.position.z - transform.position.z) - _user.XRCam.nearClipPlane - 0.05f));
            }

            transform.position = Destination;
        }

        [SerializeField]
        private float _baseSpeed = 3.0f;

        [SerializeField]
        private float _smoothMovementTime = 0.25f;

        [SerializeField]
        private float _smoothMovementDirTime = 0.1f;

        /// <summary>
        /// Both wall rays report a collision only for hits closer than this.
        /// </summary>
        private readonly float _minWallDistanceFromPlayer = 0.3f;

        [SerializeField]
        private float _subtractionSphereSize = 0.3f;

        [SerializeField]
        private float _subtractionSphereSizeMoving = 0.7f;

        [SerializeField]
        private float _subtractionSphereStretch = 0.4f;

        [SerializeField]
        private float _tunnelVisionTransitionTime = 0.8f;

        [HeaderAttribute("Fade out")]
        [SerializeField]
        private List<GameObject> _fadeOutOnCameraClose = new List<GameObject>();

        /// <summary>
        /// Camera distance range for fading, used as smoothstep edges: at 0.2 or less the avatar is
        /// invisible, at 1 or more fully opaque.
        /// </summary>
        [SerializeField]
        private Vector2 _fadeOutOnCameraRange = new Vector2(0.2f, 1f);

        /// <summary>
        /// Casts two 1-unit rays along the horizontal move direction, one from the eye and one from
        /// the body. The move counts as blocked if either hits within _minWallDistanceFromPlayer.
        /// </summary>
        private bool CollideWithWall(Vector3 movedir)
        {
            RaycastHit HitExpe = new RaycastHit();
            Vector3 lookdir = movedir;

            // Checking colision for the eyes
            lookdir.Normalize();
            bool isColliadingHead = Physics.Raycast(
                Eye.transform.position, lookdir, out HitExpe,
                1, LayerMask.GetMask("Inspection", "WalkableUGC"));

            // Checking colision at the hip
            RaycastHit HitHIP = new RaycastHit();
            bool isColliadingHip = Physics.Raycast(
                new Vector3(Body.transform.position.x, Body.transform.position.y, Body.transform.position.z),
                lookdir, out HitHIP,
                1, LayerMask.GetMask("Inspection", "WalkableUGC"));

            return (isColliadingHead && HitExpe.distance < _minWallDistanceFromPlayer)
                || (isColliadingHip && HitHIP.distance < _minWallDistanceFromPlayer);
        }

        /// <summary>
        /// Copies tracked head and hand poses into the rig's child transforms. Nodes not reported
        /// this frame keep zero position and identity rotation, and the head and body are hidden
        /// when no head is tracked.
        /// </summary>
        private void SyncRig()
        {
            if (!IsMine()) return;

            // The user height offset raises the whole tracked space, so every pose below is
            // applied in RigHolder's local space.
            RigHolder.localPosition =
                Vector3.up * ReactiveStruct.GetGlobalValue<float>("VRUI", "UserHeightOffset");

            InputTracking.GetNodeStates(_xRNodeStates);

            // Check visibility of hands
            var leftHandPresent = false;
            var rightHandPresent = false;
            var headPreset = false;

            // Values to cache
            Vector3 inputEyeClearPos = Vector3.zero;
            Quaternion inputEyeClearRot = Quaternion.identity;
            Vector3 inputLeftHandClearPos = Vector3.zero;
            Quaternion inputLeftHandClearRot = Quaternion.identity;
            Vector3 inputRightHandClearPos = Vector3.zero;
            Quaternion inputRightHandClearRot = Quaternion.identity;
            Vector3 neckOffset;

            foreach (var xrNode in _xRNodeStates)
            {
                if (xrNode.nodeType == XRNode.Head)
                {
                    headPreset = true;
                    xrNode.TryGetPosition(out inputEyeClearPos);
                    xrNode.TryGetRotation(out inputEyeClearRot);
                }

                if (xrNode.nodeType == XRNode.LeftHand)
                {
                    leftHandPresent = true;
                    xrNode.TryGetPosition(out inputLeftHandClearPos);
                    xrNode.TryGetRotation(out inputLeftHandClearRot);
                }

                if (xrNode.nodeType == XRNode.RightHand)
                {
                    rightHandPresent = true;
                    xrNode.TryGetPosition(out inputRightHandClearPos);
                    xrNode.TryGetRotation(out inputRightHandClearRot);
                }
            }

            HeadHolder.gameObject.SetActive(headPreset);
            Body.gameObject.SetActive(headPreset);

            Neck.localRotation = inputEyeClearRot;
            // The neck's local position, rotated by the head rotation, minus that position. Adding
            // it to the eye position makes the head turn about the neck pivot instead of the eye
            // point. With no rotation the offset is zero.
            neckOffset = inputEyeClearRot * Neck.localPosition - Neck.localPosition;

            HeadHolder.localPosition = inputEyeClearPos + neckOffset;

            Body.localPosition = HeadHolder.localPosition;
            // The body follows the head position but only yaws: the neck's forward is flattened
            // onto the horizontal plane, so looking up or down does not tilt the body.
            Body.transform.forward = Vector3.ProjectOnPlane(Neck.transform.forward, Vector3.up).normalized;

            // Sync to body visibility(headset on)
            if (LeftHand.gameObject.activeSelf != leftHandPresent)
            {
                this.SyncValue(KEY_LEFT_VIS, leftHandPresent);
            }
            LeftHand.gameObject.SetActive(leftHandPresent);
            LeftHand.localPosition = inputLeftHandClearPos;
            LeftHand.localRotation = inputLeftHandClearRot;

            if (RightHand.gameObject.activeSelf != rightHandPresent)
            {
                this.SyncValue(KEY_RIGHT_VIS, rightHandPresent);
            }
            RightHand.gameObject.SetActive(rightHandPresent);
            RightHand.localPosition = inputRightHandClearPos;
            RightHand.localRotation = inputRightHandClearRot;
        }

        /// <summary>
        /// Sets each listed mesh's _Opacity from how close the desktop camera is to this avatar's
        /// eye. The value is also multiplied by how well head and body face the same way, except
        /// for the element named Headset.
        /// </summary>
        private void HandleFadeOut()
        {
            float fadeFactor = (DesktopCameraController.Instance.Cam.transform.position - Eye.transform.position).magnitude;

            // When the desktop camera follows this eye, the orbit distance is used instead, and
            // first person mode gives 0, which hides the avatar completely.
            if (DesktopCameraController.Instance.CurrentFollowTarget == Eye)
            {
                fadeFactor = DesktopCameraController.Instance.UnsmoothedOrbitDistance;
                if (DesktopCameraController.Instance.ControlType == CameraControlType.FirstPerson)
                    fadeFactor = 0f;
            }

            // Example with the default range 0.2..1: a distance of 0.6 is the midpoint, so
            // smoothstep gives 0.5.
            float fadeRadiusFactor =
                RenderTools.Smoothstep(_fadeOutOnCameraRange.x, _fadeOutOnCameraRange.y, fadeFactor);

            // A forward dot product of 0.65 or more (about 49° or less between head and body)
            // keeps the factor at 1, and 0.5 or less (60° or more) drops it to 0. The right-vector
            // test multiplies in the same way.
            var headbodyOrientationDiff = RenderTools.Smoothstep(0.5f, 0.65f,
                Vector3.Dot(Neck.transform.forward, Body.transform.forward));
            headbodyOrientationDiff *= RenderTools.Smoothstep(0.5f, 0.65f,
                Vector3.Dot(Neck.transform.right, Body.transform.right));

            foreach (var element in _fadeOutOnCameraClose)
            {
                element.GetComponent<MeshRenderer>().material.SetFloat("_Opacity"
                    , fadeRadiusFactor 
                        * (element.gameObject.name == "Headset" ? 1.0f : headbodyOrientationDiff));
            }
        }

        private static readonly string KEY_LEFT_VIS = "LeftVis";
        private static readonly string KEY_RIGHT_VIS = "RightVis";
        private static readonly string KEY_FLYING = "Flying";
        private static readonly string KEY_TELEPORTING = "Teleporting";
        private static readonly string KEY_XRUSER_PRESENT = "XRUserPresent";

        private User _user;

        public Transform LeftHand, RightHand, HeadHolder, Neck, Eye, Body, NameTag, ChatIndicator, RigHolder;

        /// <summary>
        /// Public and set from two sources: Update on the local instance, and received data on
        /// remote copies.
        /// </summary>
        public bool XRUserPresence = false;

        /// <summary>
        /// Each key is optional: keys missing from a message leave the matching state as it was.
        /// </summary>
        public override void OnRemoteReceiveUpdate(Dictionary<string, byte[]> receivedData)
        {
            base.OnRemoteReceiveUpdate(receivedData);

            if (receivedData.TryGetValue(KEY_LEFT_VIS, out var leftVisBuffer))
            {
                LeftHand.gameObject.SetActive(this.Deserialize<bool>(leftVisBuffer));
            }
            if (receivedData.TryGetValue(KEY_RIGHT_VIS, out var rightVisBuffer))
            {
                RightHand.gameObject.SetActive(this.Deserialize<bool>(rightVisBuffer));
            }
            if (receivedData.TryGetValue(KEY_FLYING, out var flyingBuffer))
            {
                IsFlying = this.Deserialize<bool>(flyingBuffer);
            }
            if (receivedData.TryGetValue(KEY_TELEPORTING, out var teleportingBuffer))
            {
                IsTeleporting = this.Deserialize<bool>(teleportingBuffer);
            }
            if (receivedData.TryGetValue(KEY_XRUSER_PRESENT, out var xrUserPresentBuffer))
            {
                XRUserPresence = this.Deserialize<bool>(xrUserPresentBuffer);
            }
        }

        /// <summary>
        /// Snapshot of the same five keys that OnRemoteReceiveUpdate reads, taken from current
        /// local state.
        /// </summary>
        public override Dictionary<string, byte[]> GetNetInitData()
        {
            Dictionary<string, byte[]> dict = new Dictionary<string, byte[]>();

            dict.Add(KEY_LEFT_VIS, this.Serialize(LeftHand.gameObject.activeSelf));
            dict.Add(KEY_RIGHT_VIS, this.Serialize(RightHand.gameObject.activeSelf));
            dict.Add(KEY_FLYING, this.Serialize(IsFlying));
            dict.Add(KEY_TELEPORTING, this.Serialize(IsTeleporting));
            dict.Add(KEY_XRUSER_PRESENT, this.Serialize(XRUserPresence));

            return dict;
        }

        public override void OnStartAuthority()
        {
            base.OnStartAuthority();
        }

        public override void OnStopAuthority()
        {
            base.OnStopAuthority();
        }
    }
}
