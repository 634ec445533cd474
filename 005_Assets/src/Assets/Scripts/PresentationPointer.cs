/*
 * Draws a user's pointer beam as a short two-point line that ends just before the spot the user is
 * pointing at. Start finds the owning User, decides whether the rig is XR and local, picks the XR
 * or keyboard pointer manager, and keeps the line and indicator in the user's colour. Each Update,
 * only the local instance moves `_endPoint`: to the raycast hit, to a far point on the pointer
 * ray, or back onto `_startPoint` when the pointer is off. Every instance then chooses whether to
 * show the beam and rebuilds its segment from `_endPoint`.
 */
using System;
using UnityEngine;
using Tool = WelmeTor.UnityApp.UserToolType;
using UniRx;
using WelmeTor.UnityApp.UI;

namespace WelmeTor.UnityApp {
    public class PresentationPointer : MonoBehaviour
    {
        [SerializeField] private GameObject _endPoint;
        [SerializeField] private GameObject _startPoint;

        private Vector3 originalStartVec3;
        public Vector3 endPos { get { return _endPoint.transform.position; } }

        [SerializeField] private Transform _oculusOrigin;
        [SerializeField] private Transform _viveOrigin;
        [SerializeField] private Transform _mROrigin;
        public GameObject _thirdPersonStart;

        private LineRenderer _line;

        [SerializeField] private bool _isOn;
        [SerializeField] private bool _isXR;
        [SerializeField] private UIFloatingPanelController _floatingPanel;
        [SerializeField] private bool _isLocal;

        private PointerManager _pointerManager;
        private Vector3[] positionArray;

        [SerializeField]
        private GameObject _pointIndicator;

        [SerializeField]
        User user;

        [SerializeField]
        UserOnScreenDisplay onScreenDisplay;

        void Start()
        {
            _line = GetComponent<LineRenderer>();
            // Set from the hierarchy here, so the serialized values of `_isXR` and `_isLocal` are
            // overwritten at startup.
            _isXR = GetComponentInParent<XRUserRigController>() != null;
            _isLocal = User.LocalInstance == GetComponentInParent<User>();
            // XR rigs use the XR tool manager's pointer and all other rigs use the keyboard one,
            // so later raycasts follow the input mode chosen here.
            _pointerManager = _isXR ? GetComponentInParent<User>().XRToolManager.Pointer : GetComponentInParent<User>().KBToolManager.Pointer;
            float width = 0.01f;
            _line.startWidth = width;
            _line.endWidth = width;
            user = GetComponentInParent<User>();
            // DoOnSubscribe applies the current colour once when the subscription is made, and
            // Subscribe applies each later distinct colour change; AddTo ends the subscription
            // with this component.
            user.userColor.DistinctUntilChanged().DoOnSubscribe(() => {
                Color color = User.LocalInstance.GetUserColor(user.userColor.Value);
                // The start colour has zero alpha, so the beam fades in from its origin end to
                // full colour at the pointed end.
                _line.startColor = new Color(color.r, color.g, color.b, 0);
                _line.endColor = color;
                _pointIndicator.GetComponent<Renderer>().material.SetColor("_TintColor", color);


            }).Subscribe((x) => {
                Color color = User.LocalInstance.GetUserColor(x);
                _line.startColor = new Color(color.r, color.g, color.b, 0);
                _line.endColor = color;
                _pointIndicator.GetComponent<Renderer>().material.SetColor("_TintColor", color);
            }).AddTo(this);

            originalStartVec3 = _startPoint.transform.localPosition;
        }

        void Update() {
            bool _tempIsThirdPerson = (!_isXR && GetComponentInParent<User>().ThirdPersonAvatar.isActiveAndEnabled);
            // XR pointers count as always on, while keyboard pointers follow the user's
            // `KBPointerActive` flag.
            _isOn = _isXR || user.KBPointerActive;
            if (_isLocal) {
                // A keyboard pointer also needs the normal cursor sprite with `_spriteUpdated`
                // set; for any input the beam stays off while the pointer is over a UI canvas.
                if (_isOn && (_isXR || (!_isXR && CursorSpriteManager.Instance.currentSpriteMode == WelmeTor.UnityApp.UI.CURSORSPRITE.NORMAL && CursorSpriteManager.Instance._spriteUpdated)) && !_pointerManager.IsOnCanvas()) {
                    if (_pointerManager.GetRaycastHit(out RaycastHit hit,
                                                          distance: 10000,
                                                          overrideMask: _pointerManager.ToolManager.CurrentTool == Tool.Ruler ? (LayerMask?)LayerMask.GetMask("Inspection", "UserGenerateContent", "WalkableUGC", "Doors") : null)) {
                        _endPoint.transform.position = hit.point;
                    } else {
                        // On a miss the end goes 1000 units along the pointer ray, so the beam
                        // still points somewhere.
                        _endPoint.transform.position = _pointerManager.GetRay(false).GetPoint(1000);
                    }
                } else {
                    // Putting the end onto the start gives zero length, which the distance check
                    // further down treats as hidden.
                    _endPoint.transform.position = _startPoint.transform.position;
                    _isOn = false;
                }
            }

            // Only XR rigs report presence; for non-XR users this stays false and is only read in
            // the XR branches below.
            bool _tempIsXRUserPresent = _isXR ? GetComponentInParent<XRUserRigController>().XRUserPresence : false;
            // The beam is hidden when off, for the local XR user's own view, for a remote XR user
            // who is not present, and for a remote XR user while the floating panel's big panel is
            // open.
            if (!_isOn ||
                (_isLocal && _isXR) ||
                (!_isLocal && _isXR && !_tempIsXRUserPresent) ||
                _floatingPanel != null && _floatingPanel.IsBigPanelOpen && !_isLocal && _isXR
                ) {
                _pointIndicator.SetActive(false);
                onScreenDisplay.gameObject.SetActive(false);
                _line.enabled = false;
                return;
            }
            else {
                // Ends closer than 0.0001 mean a collapsed pointer, so nothing is drawn.
                if (Vector3.Distance(_endPoint.transform.position, _startPoint.transform.position) < 0.0001)
                {
                    _pointIndicator.SetActive(false);
                    onScreenDisplay.gameObject.SetActive(false);
                    _line.enabled = false;
                    return;
                }
                _line.enabled = true;
            }

            positionArray = null;

            Vector3 _tempUsedStartPoint = _startPoint.transform.position;

            // Remote users in third-person view draw from `_thirdPersonStart` so the beam leaves
            // the visible avatar.
            if (_tempIsThirdPerson && !_isLocal){
                _tempUsedStartPoint = _thirdPersonStart.transform.position;
            }

            // Example: if the origin is 5 units from the end, the segment runs from 3 units back
            // (clamped by the 3-unit maximum) to 0.05 units short of the end; at 2 units away it
            // starts at the real origin.
            Vector3 _tempDirVal = (_tempUsedStartPoint - _endPoint.transform.position).normalized;
            Vector3 _tempEndPointPos = _endPoint.transform.position + (_tempDirVal * 0.05f);
            float _tempRayLength = Vector3.Distance(_endPoint.transform.position, _tempUsedStartPoint);
            float _tempMaxRayLength = 3f;
            Vector3 _tempStartPointPos = _endPoint.transform.position + (_tempDirVal * (_tempRayLength > _tempMaxRayLength ? _tempMaxRayLength : _tempRayLength));
            positionArray = new Vector3[] {
                        new Vector3(_tempStartPointPos.x, _tempStartPointPos.y, _tempStartPointPos.z),
                        new Vector3(_tempEndPointPos.x, _tempEndPointPos.y, _tempEndPointPos.z)
            };

            _pointIndicator.SetActive(true);
            onScreenDisplay.gameObject.SetActive(true);
            _line.SetPositions(positionArray);
        }

        /// <summary>
        /// Sets the pointer origins based on detected device name
        /// </summary>
        void SetPointerOrigin () {
            // Device names are compared in lower case and the first match wins, so a name with
            // both "vive" and "cosmos" takes the Oculus origin; an unmatched name leaves
            // `_startPoint` where it is.
            string _tempDevice = User.LocalInstance.DeviceName;
            if (_tempDevice.ToLower().Contains("oculus") || _tempDevice.ToLower().Contains("cosmos")) {
                _startPoint.transform.localPosition = _oculusOrigin.localPosition;
            } else if (_tempDevice.ToLower().Contains("mix") || _tempDevice.ToLower().Contains("acer")) {
                _startPoint.transform.localPosition = _mROrigin.localPosition;
            } else if (_tempDevice.ToLower().Contains("vive")) {
                if (!_tempDevice.ToLower().Contains("cosmos")) {
                    _startPoint.transform.localPosition = _viveOrigin.localPosition;
                }
            }
        }
    }
}
