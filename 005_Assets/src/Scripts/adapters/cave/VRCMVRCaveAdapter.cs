/*
 * Drives the desktop camera from keyboard keys read through QuaviTra's VRDeviceMgr and from an
 * optional joystick. Update waits until DesktopCameraController.Instance exists, turns its Cam
 * off, and installs CamUpdate once as the controller's UpdateOverride. From then on, each
 * CamUpdate call reads the inputs and updates the shared "KBUI" values WalkMode and UserHeight. It
 * turns the camera about Y with an eased speed. It then either follows the third-person avatar's
 * orbit target at a set distance (walk mode) or flies freely through a position smoother. The
 * static direction helpers are shared by GetDir and CamUpdate, and the camera's position and yaw
 * are copied onto this adapter's own transform.
 */
using UnityEngine;
using static QuaviTra;

namespace WelmeTor.UnityApp.Cave
{
    public class VRCMVRCaveAdapter : BaseCaveAdapter
    {
        /// <summary>
        /// Becomes true once CamUpdate has been installed, so Update only sets the override and
        /// seeds the smoother once.
        /// </summary>
        private bool _registered;
        /// <summary>
        /// Turn rate per CamUpdate call: SmoothStep from 0 to 0.333 driven by time, so a
        /// half-second hold (time 0.5) gives 0.1665.
        /// </summary>
        private float speed;
        /// <summary>
        /// Seconds the turn input has been held, clamped to [0,1]; it rises by deltaTime while held
        /// and falls twice as fast after release.
        /// </summary>
        private float time;
        /// <summary>
        /// Assigned in Awake and may be null when no joystick is present, so every helper checks it
        /// before reading axes or buttons.
        /// </summary>
        public static vrJoystick Joystick;

        private void Awake()
        {
            Joystick = QuaviTra.VRDeviceMgr.GetJoystick();
        }

        public static bool Left()
        {
            // Each helper accepts the key or a joystick axis beyond a 0.1 dead zone; axis 0 is
            // horizontal, negative meaning left.
            return VRDeviceMgr.IsKeyPressed(VRK_A) || (Joystick != null && Joystick.GetAxisValue(0) < -0.1f);
        }

        public static bool Forward()
        {
            // On axis 1 a negative value counts as forward and a positive one as back.
            return VRDeviceMgr.IsKeyPressed(VRK_W) || (Joystick != null && Joystick.GetAxisValue(1) < -0.1f);
        }

        public static bool Back()
        {
            return VRDeviceMgr.IsKeyPressed(VRK_S) || (Joystick != null && Joystick.GetAxisValue(1) > 0.1f);
        }

        public static bool Right()
        {
            return VRDeviceMgr.IsKeyPressed(VRK_D) || (Joystick != null && Joystick.GetAxisValue(0) > 0.1f);
        }

        public static bool Up()
        {
            return VRDeviceMgr.IsKeyPressed(VRK_Q) || (Joystick != null && Joystick.IsButtonPressed(3));
        }

        public static bool Down()
        {
            return VRDeviceMgr.IsKeyPressed(VRK_E) || (Joystick != null && Joystick.IsButtonPressed(0));
        }

        public static bool Accel()
        {
            // Uses the absolute value, so pushing axis 2 either way counts as accelerating.
            return VRDeviceMgr.IsKeyPressed(VRK_LSHIFT) || (Joystick != null && Mathf.Abs(Joystick.GetAxisValue(2)) > 0.1f);
        }

        public static bool VPress()
        {
            return VRDeviceMgr.IsKeyPressed(VRK_V) || (Joystick != null && Joystick.IsButtonPressed(6));
        }

        /// <summary>
        /// Sums the forward, right and up vectors of t for each active direction, so opposite
        /// presses cancel. The sum is normalized so diagonals are not faster, e.g. Forward+Right
        /// gives length 1, or 2 with Accel. With no input the zero vector stays zero after
        /// normalizing.
        /// </summary>
        public Vector3 GetDir(Transform t)
        {
            Vector3 dist = Vector3.zero;
            if (Forward())
                dist = dist + new Vector3(t.forward.x, t.forward.y, t.forward.z);
            if (Back())
                dist = dist - new Vector3(t.forward.x, t.forward.y, t.forward.z);
            if (Left())
                dist = dist - new Vector3(t.right.x, t.right.y, t.right.z);
            if (Right())
                dist = dist + new Vector3(t.right.x, t.right.y, t.right.z);
            if (Up())
                dist = dist + new Vector3(t.up.x, t.up.y, t.up.z);
            if (Down())
                dist = dist - new Vector3(t.up.x, t.up.y, t.up.z);
            return dist.normalized * (Accel() ? 2 : 1);
        }

        /// <summary>
        /// Keeps the last turn direction so that, after release, the easing-out turn continues the
        /// same way until speed reaches 0.
        /// </summary>
        float sign = 1;

        [SerializeField]
        private Vector3 _followOffset = new Vector3(0, 0, -1); 

        [SerializeField]
        private float _followDistance = 3; // Distance to the avatar in meters

        /// <summary>
        /// Smooths the whole camera position in free-fly mode; reset whenever the mode changes or
        /// the user recenters.
        /// </summary>
        private RenderTools.PositionSmoother posSmooth = new RenderTools.PositionSmoother(2);
        /// <summary>
        /// Smooths only the camera height in walk mode, so x and z follow the avatar exactly.
        /// </summary>
        private RenderTools.ValueSmoother ySmooth = new RenderTools.ValueSmoother(0.5f, 1.0f, 0.004f, 2);

        /// <summary>
        /// Walk mode as seen on the previous call, used to detect a mode switch and reset the
        /// smoothers so the camera does not glide from a stale position.
        /// </summary>
        private bool _lastWalk = false;
        private bool _areaFollow;
        public void CamUpdate(Transform cam)
        {
            // N or button 4 turns walk mode off and M or button 5 turns it on; when both are held
            // M wins because it is applied second.
            if (VRDeviceMgr.IsKeyPressed(VRK_N) || (Joystick != null && Joystick.IsButtonPressed(4)))
                ReactiveStruct.SetGlobalValue("KBUI", "WalkMode", false);
            if (VRDeviceMgr.IsKeyPressed(VRK_M) || (Joystick != null && Joystick.IsButtonPressed(5)))
                ReactiveStruct.SetGlobalValue("KBUI", "WalkMode", true);

            // P or button 1 teleports the XR rig to the avatar's body in walk mode, or to the
            // camera otherwise; it repeats on every call while held.
            if (VRDeviceMgr.IsKeyPressed(VRK_P) || (Joystick != null && Joystick.IsButtonPressed(1)))
            {
                if (ReactiveStruct.GetGlobalValue<bool>("KBUI", "WalkMode"))
                {
                    User.LocalInstance.ChangeViewStateAndTeleportXRTo(User.LocalInstance.ThirdPersonAvatar._body.transform.position, false);
                }
                else { 
                    User.LocalInstance.ChangeViewStateAndTeleportXRTo(cam.position, false);
                }
            }

            // X or a negative axis 3 turns with sign -1, C or a positive axis 3 with sign +1; a
            // one-second hold reaches the full 0.333 per call.
            if (VRDeviceMgr.IsKeyPressed(VRK_X) || (Joystick != null && Joystick.GetAxisValue(3) < -0.1f))
            {
                time = Mathf.Clamp(time + Time.deltaTime, 0.0f, 1.0f);
                speed = Mathf.SmoothStep(0, 0.333f, time);
                sign = -1;
            }
            else if (VRDeviceMgr.IsKeyPressed(VRK_C) || (Joystick != null && Joystick.GetAxisValue(3) > 0.1f))
            {
                time = Mathf.Clamp(time + Time.deltaTime, 0.0f, 1.0f);
                speed = Mathf.SmoothStep(0, 0.333f, time);
                sign = 1;
            }
            else
            {
                time = Mathf.Clamp(time - Time.deltaTime * 2, 0.0f, 1.0f);
                speed = Mathf.SmoothStep(0, 0.333f, time);
            }
            // The minus and equals keys or axis 6 change UserHeight by 0.25 per second of holding.
            if (VRDeviceMgr.IsKeyPressed(VRK_MINUS) || (Joystick != null && Joystick.GetAxisValue(6) < -0.1f))
            {
                var height = ReactiveStruct.GetGlobalValue<float>("KBUI", "UserHeight");
                ReactiveStruct.SetGlobalValue("KBUI", "UserHeight", height - 0.25f * Time.deltaTime);
            }
            if (VRDeviceMgr.IsKeyPressed(VRK_EQUALS) || (Joystick != null && Joystick.GetAxisValue(6) > 0.1f))
            {
                var height = ReactiveStruct.GetGlobalValue<float>("KBUI", "UserHeight");
                ReactiveStruct.SetGlobalValue("KBUI", "UserHeight", height + 0.25f * Time.deltaTime);
            }

            // Only yaw is kept; pitch and roll are forced to 0, and Accel doubles the turn step.
            cam.eulerAngles = new Vector3(0, cam.eulerAngles.y + (sign * speed) * (Accel() ? 2 : 1), 0);
            transform.eulerAngles = cam.eulerAngles;

            if (ReactiveStruct.GetGlobalValue<bool>("KBUI", "WalkMode"))
            {
                // Entering walk mode: seed both smoothers from the current camera position.
                if (!_lastWalk)
                {
                    posSmooth.reset(cam.position);
                    ySmooth.reset(cam.position.y);
                }

                // WalkMode -- follow the Avatar at a distance
                if (VRDeviceMgr.IsKeyPressed(VRK_COMMA))
                    _followDistance = Mathf.Clamp(_followDistance - 0.5f * Time.deltaTime, 1, 5);

                // Comma and period shrink or grow the follow distance at 0.5 per second, kept
                // within 1 to 5.
                if (VRDeviceMgr.IsKeyPressed(VRK_PERIOD))
                    _followDistance = Mathf.Clamp(_followDistance + 0.5f * Time.deltaTime, 1, 5);

                // In walk mode Up and Down tilt the follow offset instead of flying; at distance 4
                // the y stays within [-0.25, 0.25]. The offset's x is reset to 0 here.
                if (Up())
                {
                    _followOffset = new Vector3(0, Mathf.Clamp(_followOffset.y + Time.deltaTime * 0.2f, -1 / Mathf.Max(1, _followDistance), 1 / Mathf.Max(1, _followDistance)), _followOffset.z);
                }
                if (Down())
                {
                    _followOffset = new Vector3(0, Mathf.Clamp(_followOffset.y - Time.deltaTime * 0.2f, -1 / Mathf.Max(1, _followDistance), 1 / Mathf.Max(1, _followDistance)), _followOffset.z);
                }
                // Clamped again because the distance may have grown since the offset was last set,
                // which narrows the allowed y range.
                Vector3 finalOffset = new Vector3(0, Mathf.Clamp(_followOffset.y, -1 / Mathf.Max(1, _followDistance), (1 / Mathf.Max(1, _followDistance))), _followOffset.z);
                // Places the camera from the orbit target along the camera-rotated offset times
                // the distance; the default (0,0,-1) at distance 3 puts it 3 units behind the
                // camera's facing direction.
                var dest = User.LocalInstance.ThirdPersonAvatar.orbitTarget.position + cam.TransformVector(finalOffset) * _followDistance;
                cam.position = new Vector3(dest.x, ySmooth.smooth(dest.y, Time.deltaTime), dest.z);

            }
            else {
                // Leaving walk mode: seed the smoothers from where the follow camera ended up.
                if (_lastWalk) {
                    posSmooth.reset(cam.position);
                    ySmooth.reset(cam.position.y);
                }

                // Free fly: the step is 0.75 units per call before smoothing and is not scaled by
                // deltaTime.
                Vector3 dir = GetDir(cam);
                cam.position = posSmooth.smooth(cam.position + dir * 0.75f, Time.deltaTime);
            }

            // Stored after the movement branch so the next call can detect a mode change.
            _lastWalk = ReactiveStruct.GetGlobalValue<bool>("KBUI", "WalkMode");

            // Recenter the user
            if (VRDeviceMgr.IsKeyPressed(VRK_L) || (Joystick != null && Joystick.IsButtonPressed(2))) {
                // Recentering with L or button 2. In walk mode it moves the avatar to the
                // session's group destination and puts the camera behind it; otherwise it moves
                // the camera straight there.
                if (_lastWalk) {
                    User user = User.LocalInstance;
                    user.ThirdPersonAvatar.ResetPosition(SessionManager.Instance.GetSessionProperty<Vector3>(SessionManager.KEY_GROUP_DESTINATION), false);

                    Vector3 finalOffset = new Vector3(0, Mathf.Clamp(_followOffset.y, -1 / Mathf.Max(1, _followDistance), 1 / Mathf.Max(1, _followDistance)), _followOffset.z);
                    var dest = User.LocalInstance.ThirdPersonAvatar.orbitTarget.position + cam.TransformVector(finalOffset) * _followDistance;
                    cam.position = new Vector3(dest.x, ySmooth.smooth(dest.y, Time.deltaTime), dest.z);
                } else {
                    cam.position = SessionManager.Instance.GetSessionProperty<Vector3>(SessionManager.KEY_GROUP_DESTINATION);
                }

                // Snap it
                posSmooth.reset(cam.position);
                // Both smoothers are reset after the jump so they do not pull the camera back
                // toward its old place.
                ySmooth.reset(cam.position.y);
            }

            // This is now needed since we are controlling the head directly - so that we can place the body properly
            transform.position = cam.position;
        }

        /// <summary>
        /// Returns every frame until the controller exists. After that it keeps Cam disabled on
        /// every frame, while the registration below runs only once.
        /// </summary>
        private void Update()
        {
            if (DesktopCameraController.Instance == null)
                return;

            if (DesktopCameraController.Instance.Cam.enabled)
                DesktopCameraController.Instance.Cam.enabled = false;


            if (_registered)
                return;

            DesktopCameraController.Instance.UpdateOverride = CamUpdate;
            _registered = true;

            // Starts the overridden camera level and seeds the position smoother so the first
            // CamUpdate does not drift.
            DesktopCameraController.Instance.Cam.transform.rotation = Quaternion.identity;
            posSmooth.reset(DesktopCameraController.Instance.Cam.transform.position);
        }


    }
}
