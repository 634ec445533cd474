/*
 * Runs a two-click distance measurement tool for the local user. Each frame, Update raycasts from
 * the pointer and picks a hover point, snapping it to ruler ticks, mesh edges or corners when
 * those tool options are on. LateUpdate then draws the cursor from the status and point Update
 * chose. The first click records a start point and shows a live ruler preview. The second click
 * fixes an end point, which GetEndPoint may lock to an axis, and stores it as a measurement. The
 * raycast hit, hover point and start state are shared fields that link the per-frame code to the
 * click handlers.
 */
using System;
using UnityEngine;

namespace WelmeTor.UnityApp
{
    public class TwoPointMeasurement : UserTool
    {
        /// <summary>
        /// Largest on-screen distance, in pixels, between the hover point and a mesh edge for edge
        /// snapping to apply; the XR value is used when _isXR is set.
        /// </summary>
        [SerializeField]
        public float DesktopSnapPixelThreshold = 40f;
        [SerializeField]
        public float XRSnapPixelThreshold = 10f;

        [SerializeField]
        private Ruler _rulerPreview;

        /// <summary>
        /// Last raycast from Update; ToolInteraction reuses it on click instead of casting again.
        /// </summary>
        private RaycastHit _rayHit;
        private Vector3 _currentHoverPoint;
        private Vector3 _startPointPosition;
        private Vector3 _startingNormal;

        [SerializeField]
        private bool _beginPointSet = false;

        private Vector3 _endPoint;
        [SerializeField]
        private bool _endPointSet = false;

        private readonly float offset = 0f;

        private RenderTools.SphereGizmo _hoverGizmo = new RenderTools.SphereGizmo();

        private string _cursorStatus;

        /// <summary>
        /// Clears both point flags so any half-made measurement is dropped each time the tool is
        /// enabled.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            _beginPointSet = false;
            _endPointSet = false;
            _hoverGizmo.InitResources();
        }

        protected void Update()
        {
            if (!IsMine()) // if not mine, return
            {
                return;
            }
            _pointerManager.GetRaycastHit(out _rayHit);

            // Before the first click, hovering UI or a locked state stops all work. After a start
            // point exists, the frame goes on so the preview can hide itself.
            if (!_beginPointSet && OnUIOrLocked())
            {
                _hoverGizmo.Disable();
                _cursorStatus = "OnUI";
                return; // exit early
            }

            bool onUIPanel = OnUIOrLocked();
            bool onnohit = _rayHit.collider == null;
            bool onmodel = !onUIPanel && !onnohit;

            if (onnohit)
            {
                _cursorStatus = "Nohit";
            }

            if (onUIPanel)
            {
                _cursorStatus = "OnUI";
            }

            float hoverSize = 0;
            Vector3 edgePoint = default;
            Vector3 corner = default;
            if(onmodel)
            {
                _cursorStatus = "Normal";
                if (_toolManager.GetToolOption<bool>("SnapToRulers"))
                {
                    // Ruler snapping returns a positive hoverSize when a tick was hit. Within 0.02
                    // units of the start point the snap is ignored, so the end cannot snap back
                    // onto the start.
                    _currentHoverPoint = Ruler.SnapCoord( _pointerManager.GetRay(), _rayHit.distance, out hoverSize);
                    if (_beginPointSet)
                    {
                        if ((_currentHoverPoint - _startPointPosition).magnitude < 0.02f)
                        {
                            hoverSize = 0;
                        }
                    }
                }

                if(hoverSize > 0)
                {
                    _hoverGizmo.Update(_currentHoverPoint, hoverSize, 1);
                    _cursorStatus = "Snap";
                }
                else
                {
                    if(!_beginPointSet)
                    {
                        // With no snap, the raw hit point is used. The 0.05 marker shows only
                        // before the start point is set, because the preview call below redraws it
                        // afterwards.
                        _currentHoverPoint = _rayHit.point;
                        _hoverGizmo.Update(_currentHoverPoint, 0.05f, 1);
                    }
                    else
                    {
                        _currentHoverPoint = _rayHit.point;
                        _hoverGizmo.Disable();
                    }

                }
                if ((_toolManager.GetToolOption<bool>("SnapToEdges")  || _toolManager.GetToolOption<bool>("SnapToCorners")) && _rayHit.collider.GetComponent<MeshFilter>() != null && WelmeTor.Integration.Unity.EdgeGen.SnapToEdge(_rayHit.collider.GetComponent<MeshFilter>().sharedMesh, _rayHit.collider.transform, _currentHoverPoint, float.MaxValue, out edgePoint, out corner))
                {
                    Debug.DrawLine(_currentHoverPoint, edgePoint, Color.red, 0.1f);
                    // Picks the camera used for screen-space tests: the XR camera, the cave camera
                    // covering the hover point, or the keyboard/mouse camera.
                    Camera cam = _isXR ? _user.XRCam : GlobalData.Settings.caveSettings.IsActive ? CaveCameraController.CaveCams.GetCameraFromWorldPoint(_currentHoverPoint) : _user.KBCam;
                    float threshold = _isXR ? XRSnapPixelThreshold : DesktopSnapPixelThreshold;
                    if ((cam.WorldToScreenPoint(edgePoint) - cam.WorldToScreenPoint(_currentHoverPoint)).magnitude < threshold)
                    {

                        // snap to corner
                        if (_toolManager.GetToolOption<bool>("SnapToCorners"))
                        {
                            // A corner wins over the edge point when the two are within the same
                            // pixel threshold of each other on screen.
                            if ((cam.WorldToScreenPoint(edgePoint) - cam.WorldToScreenPoint(corner)).magnitude < threshold)
                            {
                                edgePoint = corner;
                            }
                        }

                        Debug.DrawLine(_currentHoverPoint, edgePoint, Color.blue, 0.1f);
                        float minMag = 0.1f;
                        // ProjectOnPlane(v, n) - v equals -(v·n)n, so this measures how far the
                        // edge point sits off the surface along the hit normal. For example, 0.05
                        // units off is accepted and 0.3 is rejected.
                        if((Vector3.ProjectOnPlane(edgePoint- _currentHoverPoint, _rayHit.normal) - (edgePoint- _currentHoverPoint)).magnitude < minMag)
                        {
                            _currentHoverPoint = edgePoint;
                            _hoverGizmo.Update(_currentHoverPoint, 0.05f, 1);
                            _cursorStatus = "Snap";
                        }
                        
                    }
                }

            }
            else
            {
                _hoverGizmo.Disable();
                _currentHoverPoint = _rayHit.point;
            }

            // While waiting for the second click, the preview follows the axis-locked end point.
            // It hides when the pointer leaves the model, and stays unchanged over UI.
            if (_beginPointSet && !_endPointSet)
            {
                if(!onmodel)
                {
                    _rulerPreview.SetActive(false);
                }
                else
                {
                    if (!OnUIOrLocked())
                    {
                        _rulerPreview.SetActive(true);
                        _currentHoverPoint = GetEndPoint();
                        _hoverGizmo.Update(_currentHoverPoint,hoverSize, 1);
                        _rulerPreview.UpdateRuler(_startPointPosition+_startingNormal*offset, _currentHoverPoint+_startingNormal*offset);
                    }

                }
            }
                
        }

        /// <summary>
        /// Runs after Update so the cursor uses this frame's status and hover point.
        /// </summary>
        protected void LateUpdate()
        {
            PointerCursor.UpdateCursorIndicator(_pointerManager, _isXR, _cursorStatus, _currentHoverPoint, default);
        }

        /// <summary>
        /// Only hides visuals; _beginPointSet stays as it was until OnEnable clears it.
        /// </summary>
        protected void OnDisable()
        {
            _rulerPreview.SetActive(false);
            _hoverGizmo.Cleanup();
            PointerCursor.DisableCursor(_isXR, _pointerManager);
        }

        /// <summary>
        /// Touch input acts on release, while other input acts in ButtonPressed on press. Each
        /// source therefore triggers ToolInteraction once per click.
        /// </summary>
        public override void ButtonReleased(bool fromTouch, bool cancel)
        {
            base.ButtonReleased(fromTouch, cancel);
            if (!fromTouch)
            {
                return;
            }
            ToolInteraction();
            
        }

        public override void ButtonPressed(bool fromTouch)
        {
            base.ButtonPressed(fromTouch);
            if (fromTouch)
            {
                return;
            }
            ToolInteraction();            
        }

        /// <summary>
        /// Without a hit the click is refused and no state changes. The first valid click stores
        /// the start point and its surface normal. The second stores the measurement and clears
        /// _beginPointSet, so the next click starts a new one.
        /// </summary>
        private void ToolInteraction()
        {
            if (_rayHit.collider == null)
            {
                Debug.LogWarning($"[VRC Two point measurement] invalid location");
                dialogueController.CallDialogue("Invalid location");
                return;
            }
            if (!_beginPointSet)
            {
                _startingNormal = _rayHit.normal;
                _startPointPosition = _currentHoverPoint;
                _beginPointSet = true;
                // Zero-length preview at the start point until Update moves its end.
                _rulerPreview.GetComponent<Ruler>().UpdateRuler(_startPointPosition+_startingNormal*offset, _startPointPosition+_startingNormal*offset);
                _rulerPreview.SetActive(true);
            }
            else
            {
                //endpoint
                _endPoint = GetEndPoint();
                _rulerPreview.GetComponent<Ruler>().UpdateRuler(_startPointPosition+_startingNormal*offset, _endPoint+_startingNormal*offset);

                _rulerPreview.SetActive(false);

                // Both points are shifted by _startingNormal * offset, as in the preview, so the
                // stored line matches what was shown.
                WelmeTor.UGC.Measurement NewMeasurement = UGCExtensions.NewMeasurement(_startPointPosition + _startingNormal * offset, _endPoint + _startingNormal * offset);

                UGCManager.Instance.CreateOrUpdate(NewMeasurement);
                _beginPointSet = false;
            }

        }

        /// <summary>
        /// Returns the start point plus the start-to-hover offset, constrained by the MeasureLock
        /// option. X and Y project onto the north-rotated horizontal axes, Z keeps only the
        /// vertical part, Ortho keeps the largest of those three, and Horizontal drops the vertical
        /// part. For example, an offset of (2,1,3) becomes (2,0,3) under Horizontal. With no option
        /// set, the offset is kept unchanged.
        /// </summary>
        protected Vector3 GetEndPoint()
        {
            string axisToolOption = GetToolOption<string>("MeasureLock");
            Vector3 diff = _currentHoverPoint - _startPointPosition;

            // The rotation about world up comes from either the true-north or the project-north
            // angle, chosen by the AxisSetting value.
            float angle = ReactiveStruct.GetGlobalDict("Settings").GetValue<string>("AxisSetting") == "TrueNorth" ?
                BIMManager.Instance.GetSiteProjectToTrueNorthAngle(new Guid()):
                BIMManager.Instance.GetSiteProjectNorth(new Guid());
            Vector3 northPos = Quaternion.AngleAxis(angle, Vector3.up) * Vector3.right;
            Vector3 northDepth = Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward;

            // On desktop with no lock set, holding Left Shift picks a lock from the dominant
            // component of the north-snapped direction. Note that vertical (y) maps to lock "Z"
            // and z maps to "Y". For example, (0.2,3,0.5) picks "Z" and yields (0,3,0). x wins
            // ties; if y and z tie above x, no lock is chosen.
            if (Input.GetKey(KeyCode.LeftShift) && axisToolOption == "" && !_isXR)
            {
                Vector3 normDiff = diff;
                normDiff = normDiff.magnitude * AxisMeasurement.SnapToNorth(normDiff.normalized, angle);
                normDiff = new Vector3(Mathf.Abs(normDiff.x), Mathf.Abs(normDiff.y), Mathf.Abs(normDiff.z));

                if (normDiff.x >= normDiff.y && normDiff.x >= normDiff.z)
                    axisToolOption = "X";
                else if (normDiff.y > normDiff.x && normDiff.y > normDiff.z)
                    axisToolOption = "Z";
                else if (normDiff.z > normDiff.x && normDiff.z > normDiff.y)
                    axisToolOption = "Y";
            }

            if (axisToolOption == "X")
            {
                diff = Vector3.Project(diff, northPos);
            }
            else if (axisToolOption == "Y")
            {
                diff = Vector3.Project(diff, northDepth);
            }
            else if (axisToolOption == "Z")
            {
                diff = new Vector3(0, diff.y, 0);
            }
            else if (axisToolOption == "Ortho")
            {
                Vector3 xOrtho = Vector3.Project(diff, northPos);
                Vector3 yOrtho = Vector3.Project(diff, northDepth);
                Vector3 zOrtho = new Vector3(0, diff.y, 0);

                float xMag = xOrtho.sqrMagnitude;
                float yMag = yOrtho.sqrMagnitude;
                float zMag = zOrtho.sqrMagnitude;

                // On ties the vertical axis is used; for example, equal x and y magnitudes fall
                // through to zOrtho.
                if (xMag > yMag && xMag > zMag)
                    diff = xOrtho;
                else if (yMag > xMag && yMag > zMag)
                    diff = yOrtho;
                else
                    diff = zOrtho;
            }
            else if (axisToolOption == "Horizontal")
            {
                diff = Vector3.ProjectOnPlane(diff, Vector3.up);
            }

            return _startPointPosition + diff;
        }
    }
}
