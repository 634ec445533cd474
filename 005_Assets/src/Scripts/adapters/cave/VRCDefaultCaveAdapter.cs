/*
 * Drives the cave camera from mouse, keyboard and touch input once HandleCaveStart installs
 * CameraUpdateOveride as the desktop camera controller's update override. Each call reads input,
 * then HandleFree turns it into a target position and rotation through panning, wheel zoom,
 * double-click teleport, keyboard movement and walk-mode floor snapping, and SmoothUpdate eases
 * the camera transform toward those targets. ResetPosition and the resetting flags let callers
 * pull the camera to a set point, either instantly or through the same smoothing. Cave display
 * settings are copied between GlobalData.Settings.caveSettings and the "Cave" reactive store in
 * either direction by UpdateCaveSettingToReact and UpdateCaveSettingFromReact.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WelmeTor.Integration.Unity;
using WelmeTor.Format;
using WelmeTor.UnityApp.UI;
using UniRx;

namespace WelmeTor.UnityApp.Cave
{
    public class VRCDefaultCaveAdapter : BaseCaveAdapter
    {
        [Header("Cave")]
        public bool LeftWall = true;
        public bool RightWall = true;

        /// <summary>
        /// Assigned in Awake, so the most recently awakened adapter is the one referenced.
        /// </summary>
        public static VRCDefaultCaveAdapter Instance;
        public GameObject caveScreenShotUI;
        /// <summary>
        /// Working smooth times; HandlePanning sets them to 0 and HandleFree restores them from the
        /// _def* values once the middle button is released.
        /// </summary>
        [SerializeField] float _posSmoothTime = 0.3f;
        [SerializeField] float _rotSmoothTime = 0.25f;
        [SerializeField] float _YSmoothTime = 1f;
        [SerializeField] float _defPosSmoothTime = 0.3f;
        [SerializeField] float _defRotSmoothTime = 0.25f;
        [SerializeField] float _defYSmoothTime = 1f;
        [SerializeField] float _baseRotSpeed = 25f;
        [SerializeField] float _maxVerticalAngle = 75f;
        [SerializeField] float _minVerticalAngle = -75f;
        [SerializeField] float _mouseAxisThreshHold = 0.025f;
        float _freeMoveSpeed = 2f;
        float _fixedUpdateSpeed = 0.02f;
        float _acceleration = 10f;
        float _runMultiplier = 2f;

        /// <summary>
        /// Eases the camera position in SmoothUpdate; it is reset whenever _targetPosition is
        /// jumped directly, in ResetPosition and at the start of a pan.
        /// </summary>
        RenderTools.PositionSmoother _positionSmoother = new RenderTools.PositionSmoother(2);
        RenderTools.ValueSmoother _positionSmootherY = new RenderTools.ValueSmoother(0.5f, 1f, 0.004f, 2);
        RenderTools.RotationSmoother _rotationSmoother = new RenderTools.RotationSmoother(2);

        DesktopUser _desktopUser => DesktopUser.Instance;

        PointerManager _pointer => _desktopUser.Pointer;
        User _user => User.LocalInstance;
        bool _registered = false;

        public CaveSettings CurrentCaveSettings;
        public bool NativeStereo;

        [SerializeField] MouseInputData _mouseInputData;
        Vector3 _freeMoveDir;
        [SerializeField] Camera Cam;
        /// <summary>
        /// Set to 1 or -1 by the InvertUpDown subscription in HandleCaveStart; until then it is 0,
        /// so Q, E and the vertical adjustment add nothing.
        /// </summary>
        int _invertMove;
        CameraControlType _controlType;
        [SerializeField] bool _revitMode = false;

        /// <summary>
        /// A value of 0 in _lastRightClickTime means no pending first click for the double-click
        /// teleport, and 0 in _lastMovementTime means no pending render update in SmoothUpdate.
        /// </summary>
        [SerializeField] float
            _wheelSpeed,
            _currentSpeed = 0f,
            _lastRightClickTime,
            _lastMovementTime;

        /// <summary>
        /// Accumulated yaw (_xRotSelf) and pitch (_yRotSelf) in degrees; mouse deltas are summed
        /// into them and they become _targetRotation each frame.
        /// </summary>
        [SerializeField] float _xRotSelf = 0f, _yRotSelf = 0f;

        /// <summary>
        /// While set, HandleFree overrides the input-driven targets with the reset targets until
        /// the camera gets close enough.
        /// </summary>
        [SerializeField] bool
            _resettingPos = false,
            _resettingRot = false;

        [SerializeField] Vector3 _resetTargetPosition;
        [SerializeField] Vector3 _targetPosition;
        [SerializeField] Quaternion _resetTargetRotation;
        [SerializeField] Quaternion _targetRotation;

        /// <summary>
        /// Pan state: _precisePanOnce marks that the anchor point and plane were captured for the
        /// current middle-button hold.
        /// </summary>
        bool _precisePanOnce = false;
        Vector3 _panningPos, _panningNorm, _precisePanStart;

        float _accumulateUpMovement = 0f;
        /// <summary>
        /// Time spent rotating with little vertical mouse motion; after 0.75 s it clears the
        /// accumulated vertical movement.
        /// </summary>
        float _caveResetTimer = 0f;

        void Awake()
        {
            // The wall flags are read from saved settings, and the local user's view state is
            // switched off before any camera input is handled.
            Instance = this;
            LeftWall = GlobalData.Settings.caveSettings.ScreenLeft;
            RightWall = GlobalData.Settings.caveSettings.ScreenRight;
            User.LocalInstance.ChangeViewState(false);
        }

        /// <summary>
        /// Waits for the desktop camera controller, then disables its camera and destroys the
        /// desktop UI the first frame that camera is still enabled.
        /// </summary>
        void Update()
        {
            if (DesktopCameraController.Instance == null) return;
            if (DesktopCameraController.Instance.Cam.enabled)
            {
                DesktopCameraController.Instance.Cam.enabled = false;
                Destroy(DesktopUser.Instance.DesktopUI.gameObject);
            }
            if (_registered) return;
            _registered = true;
        }

        /// <summary>
        /// Input is read first so HandleFree sees this frame's buttons, axes and direction, and
        /// SmoothUpdate runs last to apply the targets HandleFree just set.
        /// </summary>
        void CameraUpdateOveride(Transform cam)
        {
            HandleInput();
            HandleFree();
            SmoothUpdate();
        }
        void HandleInput()
        {
            _mouseInputData.Update(_pointer);
            // Typing into a text field yields no keyboard movement, so keys pressed while texting
            // do not move the camera.
            _freeMoveDir = _desktopUser.Texting ? Vector3.zero : WSADQE();
        }
        /// <summary>
        /// Builds a camera-relative direction from arrow and WSAD keys, with Q and E moving along
        /// world up scaled by _invertMove. Forward includes the camera's pitch, so W moves along
        /// the view direction. Opposite keys cancel: W and S together give zero. W and D together
        /// give forward plus right, length about 1.41, which comes out as a unit diagonal.
        /// </summary>
        Vector3 WSADQE()
        {
            Vector3 dir = Vector3.zero;
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
                dir += Cam.transform.forward;
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
                dir -= Cam.transform.forward;
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
                dir -= Cam.transform.right;
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
                dir += Cam.transform.right;
            if (Input.GetKey(KeyCode.Q))
                dir += Vector3.up * ((float)_invertMove);
            if (Input.GetKey(KeyCode.E))
                dir -= Vector3.up * ((float)_invertMove);
            // normalized makes any non-zero result length 1, and a zero vector stays zero, so
            // movement speed does not depend on how many keys are held.
            return Vector3.ClampMagnitude(dir, 1).normalized;
        }
        /// <summary>
        /// Turns this frame's input into _targetPosition and _targetRotation; the camera itself is
        /// moved later by SmoothUpdate.
        /// </summary>
        void HandleFree()
        {
            // While the middle button is held, panning replaces all other handling this frame, so
            // zoom, teleport, rotation and walking are skipped.
            if (_mouseInputData.MiddleMB.Hold)
            {
                HandlePanning();
                return;
            }

            // Releasing the middle button re-arms the pan anchor and restores the smooth times
            // that panning set to zero.
            _precisePanOnce = false;
            _posSmoothTime = _defPosSmoothTime;
            _rotSmoothTime = _defRotSmoothTime;
            _YSmoothTime = _defYSmoothTime;

            Vector3 zoomedMovement = default;
            // Focus zoom follows the pointer ray: in revit mode it is on unless Left Shift is
            // held, otherwise only while Left Alt is held.
            var isRevitFocusZoom = (_revitMode && !Input.GetKey(KeyCode.LeftShift)) || (!_revitMode && Input.GetKey(KeyCode.LeftAlt));
            // The zoom velocity is scaled by 2 in the welcome room and by 3.2 elsewhere.
            zoomedMovement = HandleZoom(isRevitFocusZoom) * (_user.InWelcomeRoom ? 2f : 3.2f);

            TeleportCheck();

            float mouseX = 0f;
            float mouseY = 0f;

            Vector3 verticalAdjustment = Vector3.zero;

            if (_mouseInputData.RightMB.Hold)
            {
                // Example: axis 1, MouseSpeed 1 and _baseRotSpeed 25 give 1 × 0.016 × 1 × 25 =
                // 0.4° of yaw. Pitch uses 0.75 of the base, 0.3°, with the sign flipped so
                // mouse-up gives a negative Euler x.
                mouseX = _mouseInputData.MouseAxes.x * 0.016f * ReactiveStruct.GetGlobalValue<float>("Cave", "MouseSpeed") * _baseRotSpeed;
                mouseY = -_mouseInputData.MouseAxes.y * 0.016f * ReactiveStruct.GetGlobalValue<float>("Cave", "MouseSpeed") * (_baseRotSpeed * 0.75f);
                _accumulateUpMovement = 0;
                // Under 1° of pitch per frame counts as still; after 0.75 s of that, the
                // accumulated vertical movement is cleared.
                if (Mathf.Abs(mouseY) < 1f)
                {
                    _caveResetTimer += Time.deltaTime;
                    if (_caveResetTimer > 0.75f)
                    {
                        _caveResetTimer = 0;
                        _accumulateUpMovement = 0;
                    }
                }
                // up down movement limitation
                else if (_accumulateUpMovement > 45f)
                {
                    var moveSpeed = ReactiveStruct.GetGlobalValue<float>("Cave", "WalkSpeed") * 1.25f;
                    verticalAdjustment += Vector3.up * Time.deltaTime * _invertMove * (mouseY < 0 ? -1 : 1) * moveSpeed;
                    _lastMovementTime = Time.realtimeSinceStartup;
                }

                // Real mouse motion hides the cursor and clears the pending first click, so a drag
                // is never read as half of a double-click teleport.
                if (_mouseInputData.MouseAxes.magnitude > _mouseAxisThreshHold)
                {
                    CursorSpriteManager.Instance.currentSpriteMode = CURSORSPRITE.EMPTY;
                    _lastRightClickTime = 0;
                }
            }
            else
            {
                CursorSpriteManager.Instance.currentSpriteMode = CURSORSPRITE.NORMAL;
            }

            _xRotSelf += mouseX;
            _yRotSelf += mouseY;
            // Pitch from the mouse is held to -30..30 here, while ResetSelfRotation uses the wider
            // _minVerticalAngle.._maxVerticalAngle range.
            _yRotSelf = DesktopCameraController.ClampYAngle(_yRotSelf, -30, 30);

            // With VerticalAdjust off, pitch is forced level every frame whatever the mouse did.
            if (!ReactiveStruct.GetGlobalValue<bool>("Cave", "VerticalAdjust"))
            {
                _yRotSelf = 0;
            }
            _targetRotation = Quaternion.Euler(_yRotSelf, _xRotSelf, 0f);

            float smoothMaxSpeed = (_user.InWelcomeRoom ? _freeMoveSpeed : _freeMoveSpeed * 1.6f) * (Input.GetKey(KeyCode.LeftShift) ? _runMultiplier : 1);
            float smoothSpeed = _user.InWelcomeRoom ? _acceleration : _acceleration;

            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.Q) || Input.GetKey(KeyCode.E) ||
                Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.RightArrow))
            {
                if (_currentSpeed < smoothMaxSpeed)
                    _currentSpeed += Time.deltaTime * smoothSpeed;
                else
                    _currentSpeed = smoothMaxSpeed;
            }
            else
                _currentSpeed = 0f;
            // Keyboard movement and zoom are both per-second velocities scaled by frame time.
            // Example: WalkSpeed 2 and deltaTime 0.02 move the target 0.04 units along the key
            // direction.
            _targetPosition += (_freeMoveDir * ReactiveStruct.GetGlobalValue<float>("Cave", "WalkSpeed") + zoomedMovement) * Time.deltaTime;

            // Vertical adjustment applies only outside walk mode, where height is instead pinned
            // to the floor below.
            if (!ReactiveStruct.GetGlobalValue<bool>("KBUI", "WalkMode"))
            {
                _targetPosition += verticalAdjustment;
            }

            // Reset targets override whatever input produced, so input has no effect on a
            // resetting axis until that reset ends.
            if (_resettingPos) _targetPosition = _resetTargetPosition;
            if (_resettingRot) _targetRotation = _resetTargetRotation;

            // A position reset ends once the camera itself, not just the target, is within 0.15
            // units of the reset point.
            if (_resettingPos)
            {
                var diff = Cam.transform.position - _resetTargetPosition;
                if (diff.magnitude < 0.15f)
                    _resettingPos = false;
            }

            // A rotation reset ends within 1°; the yaw and pitch accumulators are then reloaded
            // from the camera's actual rotation so the next mouse delta continues from there
            // instead of snapping back.
            if (_resettingRot && Quaternion.Angle(Cam.transform.rotation, _targetRotation) < 1f)
            {
                _resettingRot = false;
                ResetSelfRotation(Cam.transform.rotation);
            }

            // Walk mode raycasts down from the target onto walkable layers. It snaps to floor +
            // UserHeight only if that height is below target.y + 0.5. Example with floor 0 and
            // UserHeight 1.7: a target at y 3 drops to 1.7, one at 1.5 rises to 1.7, and one at
            // 1.0 stays, since 1.7 < 1.5 is false.
            if (ReactiveStruct.GetGlobalValue<bool>("KBUI", "WalkMode"))
            {
                var layer = LayerMask.GetMask("Inspection", "ModelViewRoom", "WalkableUGC");
                RaycastHit hit;
                if (RenderTools.RaycastWithTolerance(_targetPosition, Vector3.down, out hit, 1000f, layer, 0.3f))
                {
                    if (hit.point.y + ReactiveStruct.GetGlobalValue<float>("KBUI", "UserHeight") < _targetPosition.y + 0.5f)
                    {
                        _targetPosition = hit.point + new Vector3(0, ReactiveStruct.GetGlobalValue<float>("KBUI", "UserHeight"), 0);
                    }
                }
            }
        }
        /// <summary>
        /// On the first frame of a hold, captures an anchor, the hit under the pointer or a point
        /// 20 units ahead, and a plane through it facing the camera. On later frames it moves the
        /// target by the difference between the start point and where the pointer ray now meets
        /// that plane, so the grabbed point tracks the cursor. Smooth times are set to 0 for a
        /// direct response.
        /// </summary>
        void HandlePanning(bool touch = false)
        {
            CursorSpriteManager.Instance.currentSpriteMode = CURSORSPRITE.PANNING;
            RaycastHit hit;
            _pointer.GetRaycastHit(out hit, false, false, distance: 1000, overrideMask: DesktopCameraController.Instance._orbitCamLayerMask);
            if (!_precisePanOnce)
            {
                // An in-progress reset is dropped and panning starts from the camera's actual
                // position, so the pan does not continue from the reset target.
                if (_resettingPos)
                {
                    _targetPosition = Cam.transform.position;
                    _positionSmoother.reset(_targetPosition);
                    _resettingPos = false;
                }
                _posSmoothTime = 0;
                _rotSmoothTime = 0;
                _YSmoothTime = 0;

                _resettingPos = false;

                if (hit.collider == null)
                    _panningPos = Cam.transform.position + Cam.transform.forward * 20;
                else
                    _panningPos = hit.point;

                _panningNorm = -Cam.transform.forward;
                _precisePanStart = GetWorldPosition(_panningPos, _panningNorm, touch);
                _precisePanOnce = true;
            }
            else
            {
                Vector3 delta = _precisePanStart - GetWorldPosition(_panningPos, _panningNorm, touch);
                _targetPosition += delta;
            }
        }
        /// <summary>
        /// Intersects the cave cameras' pointing ray for the mouse position with the given plane;
        /// touch is not used. The bool from Plane.Raycast is ignored, so for a parallel ray dist is
        /// 0 and the ray origin is returned, and for a plane behind the ray a point behind the
        /// origin is returned.
        /// </summary>
        Vector3 GetWorldPosition(Vector3 position, Vector3 normal, bool touch = false)
        {
            Ray ray = default;
            CaveCameraController.CaveCams.TryGetPointingRay(Input.mousePosition, out ray);
            Plane plane = new Plane(normal, position);

            plane.Raycast(ray, out float dist);
            return ray.GetPoint(dist);
        }
        /// <summary>
        /// Loads the accumulators from a given rotation: yaw from Euler y, and pitch from Euler x,
        /// which Unity reports in 0..360 (10° upward reads 350), passed through ClampYAngle with
        /// the vertical limits.
        /// </summary>
        void ResetSelfRotation(Quaternion rotation)
        {
            float angleY = rotation.eulerAngles.y;
            float angleX = rotation.eulerAngles.x;
            _xRotSelf = angleY;
            _yRotSelf = DesktopCameraController.ClampYAngle(angleX, _minVerticalAngle, _maxVerticalAngle);
        }
        /// <summary>
        /// Without smoothing, the target, the smoother and the transform are all set together and
        /// any reset is cleared. With smoothing, the reset point and flag are stored and
        /// SmoothUpdate runs right away, before HandleFree next copies the reset point into
        /// _targetPosition.
        /// </summary>
        public void ResetPosition(Vector3 pos, bool smooth = true)
        {
            if (!smooth)
            {
                _targetPosition = pos;
                _positionSmoother.reset(pos);
                Cam.transform.position = _targetPosition;
                _resettingPos = false;
            }
            else
            {
                _resetTargetPosition = pos;
                _resettingPos = true;
                SmoothUpdate();
            }
        }
        /// <summary>
        /// A right click, or a two-finger touch beginning, within 0.4 s of the previous one
        /// teleports, provided the cursor is unlocked, the user is not texting and the mouse is
        /// still. Example: clicks at 10.0 and 10.3 teleport. Clicks at 10.0 and 10.5 make the
        /// second the new first click. After a teleport the time is cleared so a third click does
        /// not chain.
        /// </summary>
        void TeleportCheck()
        {
            if (_mouseInputData.RightMB.Down || (Input.touches.Length == 2 && Input.touches[0].phase == TouchPhase.Began))
            {
                var time = Time.realtimeSinceStartup;
                if (time - _lastRightClickTime < 0.4f
                    && !DesktopUser.Instance.CursorLocked
                    && !_user.DesktopUserInstance.Texting
                    && _mouseInputData.MouseAxes.magnitude < _mouseAxisThreshHold)
                {
                    TeleportTo();
                    _lastRightClickTime = 0f;
                }
                else
                {
                    _lastRightClickTime = time;
                }
            }
        }
        /// <summary>
        /// On a hit, the welcome room converts the point from model to normal space and leaves the
        /// welcome room view. The target is lifted by UserHeight, pulled 0.5 units back toward the
        /// desktop camera to stay off walls, then floor-snapped. On a miss, the target is 10 units
        /// along the pointer ray.
        /// </summary>
        void TeleportTo()
        {
            RaycastHit hit;
            if (_pointer.GetRaycastHit(out hit, true, true) && hit.collider != null)
            {
                bool isInWelcomeRoom = _user.InWelcomeRoom;
                var hitPoint = isInWelcomeRoom ? BIMManager.Instance.ModelToNormalPosition(hit.point) : hit.point;
                if (isInWelcomeRoom)
                {
                    _user.ChangeViewState(false);
                }

                var dot = Vector3.Dot(Vector3.up, hit.normal);
                // The pull-back direction comes from the desktop controller's camera, not Cam.
                var wallOffset = DesktopCameraController.Instance.Cam.transform.position - hit.point;
                var targetPosOffset = Vector3.up * ReactiveStruct.GetGlobalValue<float>("KBUI", "UserHeight")
                    + (wallOffset.normalized) * 0.5f;

                Vector3 point = ThirdPersonTeleportCalculations(hitPoint + targetPosOffset);

                _user.SetKBCameraPos(point, true);
            }
            else
            {
                _user.SetKBCameraPos(Cam.transform.position + _pointer.GetRay(false).direction * 10f, true);
            }

        }
        /// <summary>
        /// Same floor snap as walk mode, but 0.1 below UserHeight. Example with floor 0 and
        /// UserHeight 1.7: a target at y 2.2 gives 1.6 &lt; 2.7, so it returns y 1.6.
        /// </summary>
        Vector3 ThirdPersonTeleportCalculations(Vector3 targetPos)
        {
            float userHeight = ReactiveStruct.GetGlobalValue<float>("KBUI", "UserHeight") - 0.1f;

            var layer = LayerMask.GetMask("Inspection", "ModelViewRoom", "WalkableUGC");
            RaycastHit hit;
            if (RenderTools.RaycastWithTolerance(targetPos, Vector3.down, out hit, 1000f, layer, 0.3f))
            {
                if (hit.point.y + userHeight < targetPos.y + 0.5f)
                {
                    return hit.point + new Vector3(0, userHeight, 0);

                }
            }

            return targetPos;
        }

        /// <summary>
        /// Integrates wheel input into _wheelSpeed and returns a zoom velocity. Scrolling the same
        /// way as the current speed adds 0.3 × |speed| extra, and the welcome room halves input.
        /// Speed then decays with a 0.05 s time constant: at deltaTime 0.02 it keeps e^(-0.4) ≈
        /// 0.67. Example: WheelAxis 0.1 from rest adds about 0.1 / 0.0501 ≈ 2.
        /// </summary>
        Vector3 HandleZoom(bool focusZoom, bool touch = false)
        {
            RaycastHit hit;
            _pointer.GetRaycastHit(out hit, false, false, distance: 1000, overrideMask: DesktopCameraController.Instance._orbitCamLayerMask);

            float frontumMax = 5f,
                smoothAmount = 0.3f,
                playModeModMod = _user.InWelcomeRoom ? 0.5f : 1f;

            float smoothTime = 0.05f;

            _wheelSpeed +=
                (1 + (Mathf.Sign(_wheelSpeed) == Mathf.Sign(_mouseInputData.WheelAxis) ? Mathf.Abs(smoothAmount * _wheelSpeed) : 0))
                * playModeModMod * _mouseInputData.WheelAxis / (smoothTime + 0.0001f);
            _wheelSpeed *= Mathf.Exp(-Time.deltaTime / (smoothTime + 0.0001f));

            Vector3 direction = focusZoom ? _pointer.GetRay(false).direction : Cam.transform.forward;

            // Pressing Left Alt outside revit mode zeroes the speed, so momentum does not carry
            // into the newly chosen direction.
            if (!_revitMode && Input.GetKeyDown(KeyCode.LeftAlt))
                _wheelSpeed = 0;
            // With focus zoom over a hit, the zoom heads from the cursor's world point to the hit.
            // Its reach becomes that distance, capped at 5 and shortened by 0.02 when zooming in
            // or at rest.
            if (hit.collider != null && focusZoom)
            {
                Vector3 origin = Cam.ScreenToWorldPoint(touch ? new Vector3(Input.touches[0].position.x, Input.touches[0].position.y, 0) : new Vector3(_mouseInputData.CursorPosition.x, _mouseInputData.CursorPosition.y, 0));
                Vector3 hitPos = hit.point;

                direction = (hitPos - origin).normalized;
                frontumMax = Vector3.Distance(hitPos, origin);

                if (_wheelSpeed >= 0)
                    frontumMax -= 0.02f;

                frontumMax = Mathf.Clamp(frontumMax, 0f, 5f);
            }

            float movementAmount = _wheelSpeed * 0.01f * 70f * Mathf.Clamp(frontumMax, 0.01f, 5f);

            // clamp movement speed

            float clampDenominator = movementAmount;
            // The magnitude is capped at 0.99 of the reach. Example: speed 10 and reach 5 give 10
            // × 0.7 × 5 = 35, cut to 4.95.
            clampDenominator = Mathf.Sign(movementAmount) * Mathf.Min((0.99f) * frontumMax, Mathf.Abs(movementAmount));

            return direction * clampDenominator;
        }

        /// <summary>
        /// Eases the camera toward the targets, with roll always forced to 0. Moving more than 0.01
        /// from the target marks movement. Once 0.3 s pass with no movement and position smoothing
        /// completes, the render control gets a single update request at the camera position, and
        /// clearing _lastMovementTime keeps it from repeating until the next movement.
        /// </summary>
        void SmoothUpdate()
        {
            if (Vector3.Distance(Cam.transform.position, _targetPosition) > 0.01f)
            {
                _lastMovementTime = Time.realtimeSinceStartup;
            }

            Cam.transform.position = _positionSmoother.smooth(_targetPosition, Time.deltaTime, _posSmoothTime, 0.004f);

            Quaternion newRot = _rotationSmoother.smooth(_targetRotation, Time.deltaTime, _rotSmoothTime, 0.72f);
            var euler = newRot.eulerAngles;
            Cam.transform.eulerAngles = new Vector3(euler.x, euler.y, 0f);


            if (_lastMovementTime != 0 && Time.realtimeSinceStartup - _lastMovementTime > 0.3f && _positionSmoother.isSmoothComplete())
            {
                _lastMovementTime = 0;
                WelmeTorRenderControl.GetGlobalInstance().NowIsAGoodTimeToUpdateIfNeeded(Cam.transform.position);
            }
        }

        /// <summary>
        /// The InvertUpDown subscription sets _invertMove, and OrbitMode is read into revit mode.
        /// Settings are pushed into the "Cave" store before the update override is installed, so
        /// the first HandleFree already finds MouseSpeed and WalkSpeed there.
        /// </summary>
        public void HandleCaveStart()
        {
            print("cave controller Start cave");

            ReactiveStruct.GetGlobalDict("Settings").GetValueAsObservable<bool>("InvertUpDown").Subscribe(a =>
            {
                _invertMove = a ? 1 : -1;
            });
            _revitMode = ReactiveStruct.GetGlobalValue<bool>("Settings", "OrbitMode");

            UpdateCaveSettingToReact();
            DesktopCameraController.Instance.UpdateOverride = CameraUpdateOveride;
        }

        public void HandleCaveClosed()
        {
            UpdateCaveRegistry();
        }

        void ReadCaveRegistry()
        {
        }

        void UpdateCaveRegistry()
        {
        }

        /// <summary>
        /// Copies each cave setting into the "Cave" store; CaveUserHeight goes to
        /// "Cave"/"UserHeight", a different key from the "KBUI"/"UserHeight" read by walk mode and
        /// teleport.
        /// </summary>
        public void UpdateCaveSettingToReact()
        {
            ReactiveStruct.SetGlobalValue("Cave", "Separation", GlobalData.Settings.caveSettings.Separation);
            ReactiveStruct.SetGlobalValue("Cave", "WallWidth", GlobalData.Settings.caveSettings.WallWidth);
            ReactiveStruct.SetGlobalValue("Cave", "DistanceToWall", GlobalData.Settings.caveSettings.DistanceToWall);
            ReactiveStruct.SetGlobalValue("Cave", "OffsetY", GlobalData.Settings.caveSettings.OffsetY);
            ReactiveStruct.SetGlobalValue("Cave", "OffsetX", GlobalData.Settings.caveSettings.OffsetX);
            ReactiveStruct.SetGlobalValue("Cave", "LeftAngle", GlobalData.Settings.caveSettings.LeftAngle);
            ReactiveStruct.SetGlobalValue("Cave", "RightAngle", GlobalData.Settings.caveSettings.RightAngle);
            ReactiveStruct.SetGlobalValue("Cave", "FlipFront", GlobalData.Settings.caveSettings.FlipFront);
            ReactiveStruct.SetGlobalValue("Cave", "FlipRight", GlobalData.Settings.caveSettings.FlipRight);
            ReactiveStruct.SetGlobalValue("Cave", "FlipLeft", GlobalData.Settings.caveSettings.FlipLeft);
            ReactiveStruct.SetGlobalValue("Cave", "PresentorInput", GlobalData.Settings.caveSettings.PresentorInput);
            ReactiveStruct.SetGlobalValue("Cave", "MouseSpeed", GlobalData.Settings.caveSettings.MouseSpeed);
            ReactiveStruct.SetGlobalValue("Cave", "WalkSpeed", GlobalData.Settings.caveSettings.WalkSpeed);
            ReactiveStruct.SetGlobalValue("Cave", "DistanceAboveFloor", GlobalData.Settings.caveSettings.DistanceAboveFloor);
            ReactiveStruct.SetGlobalValue("Cave", "UserHeight", GlobalData.Settings.caveSettings.CaveUserHeight);
        }
        /// <summary>
        /// Reads back the same key list that UpdateCaveSettingToReact writes, so a round trip
        /// leaves every setting unchanged.
        /// </summary>
        public void UpdateCaveSettingFromReact()
        {
            print("cave controller Update Cave Setting from React");
            GlobalData.Settings.caveSettings.Separation = ReactiveStruct.GetGlobalValue<float>("Cave", "Separation");
            GlobalData.Settings.caveSettings.WallWidth = ReactiveStruct.GetGlobalValue<float>("Cave", "WallWidth");
            GlobalData.Settings.caveSettings.DistanceToWall = ReactiveStruct.GetGlobalValue<float>("Cave", "DistanceToWall");
            GlobalData.Settings.caveSettings.OffsetY = ReactiveStruct.GetGlobalValue<float>("Cave", "OffsetY");
            GlobalData.Settings.caveSettings.OffsetX = ReactiveStruct.GetGlobalValue<float>("Cave", "OffsetX");
            GlobalData.Settings.caveSettings.LeftAngle = ReactiveStruct.GetGlobalValue<float>("Cave", "LeftAngle");
            GlobalData.Settings.caveSettings.RightAngle = ReactiveStruct.GetGlobalValue<float>("Cave", "RightAngle");
            GlobalData.Settings.caveSettings.FlipFront = ReactiveStruct.GetGlobalValue<bool>("Cave", "FlipFront");
            GlobalData.Settings.caveSettings.FlipRight = ReactiveStruct.GetGlobalValue<bool>("Cave", "FlipRight");
            GlobalData.Settings.caveSettings.FlipLeft = ReactiveStruct.GetGlobalValue<bool>("Cave", "FlipLeft");
            GlobalData.Settings.caveSettings.PresentorInput = ReactiveStruct.GetGlobalValue<bool>("Cave", "PresentorInput");
            GlobalData.Settings.caveSettings.MouseSpeed = ReactiveStruct.GetGlobalValue<float>("Cave", "MouseSpeed");
            GlobalData.Settings.caveSettings.WalkSpeed = ReactiveStruct.GetGlobalValue<float>("Cave", "WalkSpeed");
            GlobalData.Settings.caveSettings.DistanceAboveFloor = ReactiveStruct.GetGlobalValue<float>("Cave", "DistanceAboveFloor");
            GlobalData.Settings.caveSettings.CaveUserHeight = ReactiveStruct.GetGlobalValue<float>("Cave", "UserHeight");
        }
    }
}
