/*
 * Measurement tool that previews a ruler from the pointed-at surface along an axis until it meets
 * other geometry, then saves it as a measurement on press or touch. Each frame, Update raycasts
 * from the pointer and picks a direction, either the surface normal or that normal snapped to
 * north-aligned axes. It then runs AxisRaycast and places the preview with SetupRuler, and
 * LateUpdate draws the cursor from the status that Update left. _rulerSet carries Update's result
 * to ToolInteraction, which creates nothing while no ruler is set. The per-frame and enable
 * methods return at once for users who do not own the tool.
 */
using UnityEngine;
using WelmeTor.Common;
using WelmeTor.Format;

using WelmeTor.UGC;

namespace WelmeTor.UnityApp
{
    public class AxisMeasurement : UserTool
    {
        [SerializeField] private LayerMask _axisRulerMask;
        [SerializeField] private Ruler _rulerPreview;

        RaycastHit _rayHit;
        /// <summary>
        /// True while the preview shows a valid span; set by SetupRuler, cleared by ClearRuler and
        /// by Update on a miss.
        /// </summary>
        bool _rulerSet;

        /// <summary>
        /// Left by Update for LateUpdate's cursor: "OnUI", "Nohit" or "Normal".
        /// </summary>
        string _cursorStatus;

        protected void Update()
        {
            if (!IsMine()) return;
            if (!_pointerManager.GetRaycastHit(out _rayHit, false) || OnUIOrLocked())
            {
                ClearRuler();
                _rulerSet = false;

                _cursorStatus = OnUIOrLocked() ? "OnUI" : "Nohit";
                return;
            }
            Vector3 normal = Vector3.zero;
            // With MeasureUseAxis off the ruler follows the raw surface normal; with it on, the
            // normal is snapped to vertical or to horizontal axes rotated by the angle that the
            // AxisSetting value selects.
            if (!_toolManager.GetToolOption<bool>("MeasureUseAxis"))
            {
                normal = _rayHit.normal;
            }
            else
            {
                if (ReactiveStruct.GetGlobalDict("Settings").GetValue<string>("AxisSetting") == "TrueNorth")
                {
                    normal = SnapToNorth(_rayHit.normal, BIMManager.Instance.GetSiteProjectToTrueNorthAngle());
                }
                else
                {
                    normal = SnapToNorth(_rayHit.normal, BIMManager.Instance.GetSiteProjectNorth());
                }
            }
            // The ray starts at the hit point, offset along the real surface normal, but travels
            // along the chosen direction.
            System.Collections.Generic.List<Vector3> endpoints = AxisRaycast(_rayHit.point, _rayHit.normal, normal);

            _rulerSet = endpoints.Count != 0;
            if (endpoints.Count == 0)
            {
                _cursorStatus = "Nohit";
                ClearRuler();
                return;
            }

            _cursorStatus = "Normal";
            // Only the first endpoint is used, which is the door pass-through hit when AxisRaycast
            // found one.
            SetupRuler(endpoints[0]);
        }

        protected void LateUpdate()
        {
            if (!IsMine()) return;
            PointerCursor.UpdateCursorIndicator(_pointerManager, _isXR, _cursorStatus, _rayHit.point);
        }

        protected void OnDisable()
        {
            if (!IsMine()) return;
            ClearRuler();
            PointerCursor.DisableCursor(_isXR, _pointerManager);
        }

        /// <summary>
        /// Returns ±up when the vector is mostly vertical (|dot| &gt; 0.8), else ±rotated X, then
        /// ±rotated Z, when the dot with that axis exceeds 0.5, else the normalized input. Example
        /// with angle 0: (0.6, 0, 0.8) has dot 0.6 with X, so it snaps to (1, 0, 0) although it
        /// lies nearer Z.
        /// </summary>
        public static Vector3 SnapToNorth(Vector3 vec, float angleFromTrueNorthToTrueEast)
        {
            vec = vec.normalized;

            Vector3 trueX = Quaternion.AngleAxis(angleFromTrueNorthToTrueEast, Vector3.up) * Vector3.right;
            Vector3 trueZ = Quaternion.AngleAxis(angleFromTrueNorthToTrueEast, Vector3.up) * Vector3.forward;
            if (Mathf.Abs(Vector3.Dot(vec, Vector3.up)) > 0.8f)
            {
                return Vector3.up * Mathf.Sign(Vector3.Dot(vec, Vector3.up));
            }

            if (Mathf.Abs(Vector3.Dot(vec, trueX)) > 0.5f)
            {
                return trueX * Mathf.Sign(Vector3.Dot(vec, trueX));
            }

            if (Mathf.Abs(Vector3.Dot(vec, trueZ)) > 0.5f)
            {
                return trueZ * Mathf.Sign(Vector3.Dot(vec, trueZ));
            }


            return vec;
        }

        public void ClearRuler()
        {
            if (!IsMine()) return;
            _rulerPreview.SetActive(false);
            _rulerSet = false;
        }

        public void SetupRuler(Vector3 endpoint)
        {
            if (!IsMine()) return;
            _rulerPreview.UpdateRuler(_rayHit.point, endpoint);
            _rulerPreview.SetActive(true);
            _rulerSet = true;
        }

        /// <summary>
        /// Touch acts on release and other input on press, so each press triggers one interaction.
        /// </summary>
        public override void ButtonReleased(bool fromTouch, bool cancel)
        {
            if (!fromTouch) return;
            ToolInteraction();
        }

        public override void ButtonPressed(bool fromTouch)
        {
            if (fromTouch) return;
            ToolInteraction();
        }

        /// <summary>
        /// Raycasts again, so the measurement starts at the fresh hit point and ends at the
        /// preview's end point; a miss with no collider shows an "Invalid location" dialogue.
        /// </summary>
        private void ToolInteraction()
        {
            if (!_rulerSet) return;

            if (_pointerManager.GetRaycastHit(out _rayHit))
            {
                if (ValidHit(_rayHit))
                {
                    WelmeTor.UGC.Measurement newMeasurement = UGCExtensions.NewMeasurement(_rayHit.point, _rulerPreview.EndPoint.transform.position);
                    UGCManager.Instance.CreateOrUpdate(newMeasurement);
                }
            }
            else
            {
                if (_rayHit.collider == null)
                {
                    dialogueController.CallDialogue("Invalid location", 1);
                }
            }
        }

        System.Collections.Generic.List<Vector3> AxisRaycast(Vector3 point, Vector3 normal, Vector3 direction)
        {
            System.Collections.Generic.List<Vector3> endpoints = new System.Collections.Generic.List<Vector3>();

            // Starting 0.001 off the surface keeps the ray from hitting the surface it starts on;
            // the mask adds the Doors layer to the ruler mask.
            if (RaycastWrapper.Raycast(point + (normal.normalized * 0.001f), direction, out RaycastHit hit1, Mathf.Infinity, _axisRulerMask | 1 << LayerMask.NameToLayer("Doors")))
            {
                // The predicate flags hits on doors whose group is hidden; any hit2 is listed
                // before hit1 and so takes precedence.
                RaycastWrapper.RaycastAgainsDoors(hit1, direction, out RaycastHit hit2, _axisRulerMask | 1 << LayerMask.NameToLayer("Doors"), 
                    (RaycastHit a) =>
                    {
                        int groupId;
                        if (BIMManager.TryGetGroupIDFromRaycastHit((a), out groupId) && BIMManager.Instance.IsDoorHidden(groupId))
                        {
                            return true;
                        }
                        return false;
                    });

                if (hit2.collider != null)
                {
                    endpoints.Add(hit2.point);
                }

                endpoints.Add(hit1.point);
            }

        // Empty when the first ray misses, which Update treats as no ruler.
        return endpoints;
            
        }
    }

}
