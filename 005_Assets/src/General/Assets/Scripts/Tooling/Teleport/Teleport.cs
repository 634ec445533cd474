/*
 * Chooses a teleport destination from the pointer raycast and moves the local user there, using
 * XR-rig placement or desktop-camera placement. ButtonPressed validates the target and arms
 * _settingLocation, and ButtonReleased teleports only if still armed and not cancelled. Meanwhile
 * Update computes _previewLocation and _previewDisplayBool, which TeleportPreview reads each
 * frame. In XR, pointing at a near-vertical surface pushes the pointer offset forward by
 * _goThroughDistance. With desktop touch, a second finger within about half a second of the press
 * cancels the teleport.
 */
using UnityEngine;
using WelmeTor.UnityApp;
using WelmeTor.UnityApp.Cave;
using WelmeTor.UnityApp.Network;
using WelmeTor.UnityApp.UI;

namespace WelmeTor.UnityApp
{
    public class Teleport : UserTool
    {
        #region Variables
        /// <summary>
        /// Forward pointer offset used on vertical surfaces, also passed to FitRig when placing the
        /// XR rig.
        /// </summary>
        [SerializeField]
        private float _goThroughDistance;

        [SerializeField]
        private bool _settingLocation;
        /// <summary>
        /// Multi-touch cancel flag: cleared on each press, set in Update, and checked together with
        /// the release's own cancel argument.
        /// </summary>
        bool cancel;

        /// <summary>
        /// Frames left in the multi-touch cancel window; Update counts it down to -1, where it
        /// stops.
        /// </summary>
        int counter;

        //preview location
        public Vector3 _previewLocation;
        //add display bool for hide and show
        public bool _previewDisplayBool;

        #endregion

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!IsMine()) { return; }

            _settingLocation = false;
            _pointerManager.ClearOffset();

            //when initial setup, make it hide
            _previewDisplayBool = false;
        }

        private void Update()
        {
            // When not the owner or over UI, the preview is hidden and nothing else runs this
            // frame, including the countdown.
            if (!IsMine() || OnUIOrLocked())
            {
                //hide preview when on UI
                _previewDisplayBool = false;
                return;
            }
            if (_pointerManager == null) { base.OnEnable(); }

            //convert to XR position if raycaster
            if (_isXR)
            {
                CheckWithinGoThroughRange();
            }

            RaycastHit hit;
            // The preview is shown only for a valid hit whose preview location is not the zero
            // vector (PreviewLocation returns zero for "no preview"); on desktop it is also hidden
            // while the user is texting.
            if (_pointerManager.GetRaycastHit(out hit) && ValidHit(hit))
            {
                //get preview position.
                _previewLocation = PreviewLocation(hit);

                //only allow display when valid hit exists AND isXR not childed to other
                if ((_previewLocation != Vector3.zero && _isXR) || (_previewLocation != Vector3.zero && !_isXR && !_user.DesktopUserInstance.Texting))
                    _previewDisplayBool = true;
                else
                    _previewDisplayBool = false;
            }
            else if (_previewDisplayBool)
                _previewDisplayBool = false;

            if (counter >= 0)
            {
                counter--;
            }

            // Cancels only on desktop, with more than one touch, while armed and inside the window
            // set at press.
            if (!_isXR && Input.touchCount > 1 && _settingLocation && counter > 0)
            {
                cancel = true;
            }
        }

        private void OnDisable()
        {
            if (!IsMine()) { return; }

            _settingLocation = false;
            _pointerManager.ClearOffset();
            _previewDisplayBool = false;
        }

        private void CheckWithinGoThroughRange()
        {
            if (!IsMine()) { return; }

            if (HittingVerticleSurface())
            {
                _pointerManager.SetOffset(new Vector3(0, 0, _goThroughDistance));
            }
            else
            {
                _pointerManager.ClearOffset();
            }
        }

        private bool HittingVerticleSurface()
        {
            RaycastHit hit;
            if (_pointerManager.GetRaycastHit(out hit, false, false, 10000) && ValidHit(hit))
            {
                // A normal with |y| < 0.1 lies within about 5.7° of vertical; misses and invalid
                // hits count as not vertical.
                if (Mathf.Abs(hit.normal.y) < 0.1f)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        public override void ButtonPressed(bool fromTouch)
        {
            base.ButtonPressed(fromTouch);
            if (!IsMine()) { return; }
            if (_pointerManager == null) { base.OnEnable(); }

            cancel = false;
            // At 60 fps, 0.5 / 0.0167 gives a 30-frame cancel window.
            counter = Mathf.FloorToInt(0.5f / Time.deltaTime);

            // Applying the offset before raycasting makes the press check the same point that
            // release will use.
            CheckWithinGoThroughRange();

            RaycastHit hit;
            if (_pointerManager.GetRaycastHit(out hit, distance: 10000) && ValidHit(hit))
            {
                if (!_settingLocation)
                {
                    _settingLocation = true;
                }
            }
            else
            {
                // An invalid target disarms the tool, so the following release does nothing.
                _settingLocation = false;
                dialogueController.CallDialogue("Invalid teleport location");
            }
        }

        public override void ButtonReleased(bool fromTouch, bool cancel)
        {
            base.ButtonReleased(fromTouch, cancel);
            // Returns early for non-owners or a non-normal cursor, without clearing
            // _settingLocation.
            if(!IsMine() || CursorSpriteManager.Instance.currentSpriteMode != CURSORSPRITE.NORMAL) { return; }

            if (_pointerManager == null) { base.OnEnable(); }

            // Either cancel source disarms the tool without teleporting.
            if (cancel || this.cancel)
            {
                _settingLocation = false;
                return;
            }

            //only run teleport if settingLocation
            if (!_settingLocation) { return; }

            CheckWithinGoThroughRange();

            RaycastHit hit;
            if (_pointerManager.GetRaycastHit(out hit, distance: 10000) && ValidHit(hit))
            {
                TeleportTo(hit);
            }
            // Disarmed after every armed release, whether or not the final raycast hit.
            _settingLocation = false;
        }

        private void TeleportTo(RaycastHit raycastHit)    // This function actually teleports the avatar
        {
            if (!IsMine()) { return; }

            // In the welcome room the hit is in model space: it is converted to a normal-space
            // position and the view state is changed.
            bool inModelroom = _user.InWelcomeRoom;
            //only fot other's view model
            Vector3 raycastPos = inModelroom ? BIMManager.Instance.ModelToNormalPosition(raycastHit.point) : raycastHit.point;
            //change view model to normal
            if (inModelroom) { _user.ChangeViewState(false); }

            // The XR rig path serves XR users and desktop users whose TeleportTarget option is
            // "XR".
            if (_isXR || (!_isXR && _toolManager.GetToolOption<string>("TeleportTarget") == "XR"))
            {
                if (_user.RxPresenting.Value) // if presenting, control group session data
                {
                    // While presenting, the FitRig head position and the current view rotation are
                    // published to the session before the local rig is moved the same way as in
                    // the non-presenting branch.
                    SessionManager.Instance.UpdateSessionProperty<Vector3>(SessionManager.KEY_GROUP_DESTINATION, _user.XRRig.FitRig(raycastPos, raycastHit.normal, _goThroughDistance));
                    SessionManager.Instance.UpdateSessionProperty<Quaternion>(SessionManager.KEY_GROUP_ORIENTATION, _isXR ? _user.XRRig.Eye.rotation : DesktopCameraController.Instance.Cam.transform.rotation);
                    _user.TeleportXRTo(_user.XRRig.GetPosFromHeadPos(_user.XRRig.FitRig(raycastPos, raycastHit.normal, _goThroughDistance)));
                }
                else
                {
                    _user.TeleportXRTo(_user.XRRig.GetPosFromHeadPos(_user.XRRig.FitRig(raycastPos, raycastHit.normal, _goThroughDistance)));
                }
            }
            else
            {
                //be able to cancel the teleport if the angle is too steep and raycastHit is not on the ground.
                bool isGround = Vector3.Dot(Vector3.up, raycastHit.normal) > 0.5f;

                //finds offset for raycast hit and floor plane raycasted by screen raycaster
                var calculationVector = DesktopCameraController.Instance.Cam.transform.position - raycastHit.point;

                // A hit counts as ground when its normal is within 60° of up (dot > 0.5), and the
                // camera goes UserHeight above it; otherwise it backs off 0.3 from the surface
                // toward the camera.
                var p = isGround ? Vector3.up * ReactiveStruct.GetGlobalValue<float>("KBUI", "UserHeight") : calculationVector.normalized * 0.3f;
                var newPos = raycastPos + p;
                // Checks if current camera mode is third person

                if (DesktopCameraController.Instance.CurrentFollowTarget == _user.ThirdPersonAvatar.orbitTarget || GlobalData.Settings.caveSettings.IsActive && (!CaveManager.Instance.UsingIgloo && !CaveManager.Instance.UsingIgloo))
                {
                    // Because && binds tighter than ||, this applies in third person, or with the
                    // cave active and no igloo. The camera goes UserHeight up plus 0.5 toward the
                    // camera, then is snapped to the floor.
                    p = Vector3.up * ReactiveStruct.GetGlobalValue<float>("KBUI", "UserHeight") + calculationVector.normalized * 0.5f;
                    newPos = ThirdPersonTeleportCalculations(raycastPos + p);
                }

                //sets desktop camera to computed pos
                _user.SetKBCameraPos(newPos, true);
                return;
            }
        }

        private Vector3 PreviewLocation(RaycastHit raycastHit)
        {
            bool inModelroom = _user.InWelcomeRoom;
            //only fot other's view model
            Vector3 raycastPos = inModelroom ? BIMManager.Instance.ModelToNormalPosition(raycastHit.point) : raycastHit.point;

            // An XR user gets a location only while armed; a desktop user targeting XR gets one at
            // any time; every other case falls through to zero.
            if ((_settingLocation && _isXR) || (!_isXR && _toolManager.GetToolOption<string>("TeleportTarget") == "XR"))     
            {
                return _user.XRRig.GetPosFromHeadPos(_user.XRRig.FitRig(raycastPos, raycastHit.normal, _goThroughDistance));
            }
            else if(!_isXR)
            {
                //be able to cancel the teleport if the angle is too steep and raycastHit is not on the ground.
                bool isGround = Vector3.Dot(Vector3.up, raycastHit.normal) > 0.5f;

                //finds offset for raycast hit and floor plane raycasted by screen raycaster
                var calculationVector = DesktopCameraController.Instance.Cam.transform.position - raycastHit.point;

                var p = isGround ? Vector3.up * ReactiveStruct.GetGlobalValue<float>("KBUI", "UserHeight") : calculationVector.normalized * 0.3f;
                var newPos = raycastPos + p;

                // Checks if current camera mode is third person
                if (DesktopCameraController.Instance.CurrentFollowTarget == _user.ThirdPersonAvatar.orbitTarget || GlobalData.Settings.caveSettings.IsActive && (!CaveManager.Instance.UsingIgloo && !CaveManager.Instance.UsingIgloo))
                {
                    p = Vector3.up * ReactiveStruct.GetGlobalValue<float>("KBUI", "UserHeight") + calculationVector.normalized * 0.5f;
                    newPos = ThirdPersonTeleportCalculations(raycastPos + p);
                }

                // Returns a floor-level point by removing UserHeight: a ground hit at y 0 with
                // height 1.7 puts the camera at 1.7 and the preview at 0.
                return newPos - Vector3.up * ReactiveStruct.GetGlobalValue<float>("KBUI", "UserHeight");
            }
            //return zero since no rigs are found
            return Vector3.zero;

        }

        // Snaps the owner's head to be as close to the floor as possible
        // while avoiding clipping
        Vector3 ThirdPersonTeleportCalculations(Vector3 targetPos)
        {
            // The minus 0.1 accounts for floor errors
            float headToFloorDist = ReactiveStruct.GetGlobalValue<float>("KBUI", "UserHeight") - 0.1f;

            // Casts down from the target. If the floor plus head height (UserHeight - 0.1) is
            // below target.y + 0.5, the head is placed on that floor. Example: target y 5, floor
            // 2, height 1.7 gives 3.6 < 5.5, so y 3.6. A floor at 4.5 gives 6.1, which is not
            // below 5.5, so the target is kept.
            if(RenderTools.RaycastWithTolerance(targetPos, Vector3.down, out RaycastHit floorHit, 1000f, LayerMask.GetMask("Inspection", "ModelViewRoom", "WalkableUGC"), 0.3f))
            {
                if(floorHit.point.y + headToFloorDist < targetPos.y + 0.5f)
                {
                    return floorHit.point + new Vector3(0, headToFloorDist, 0);
                }
            }

            return targetPos;
        }
    }
}
