/*
 * Turns pointer input into freehand annotation strokes for the locally owned user tool. A button
 * press starts a stroke, Update appends points while the button is held, and release finishes the
 * stroke in the shared FreeHandAnnotatorController. Points are placed either a fixed distance
 * along the pointer ray or on the surface the ray hits, depending on the "DrawProjected" tool
 * option read every frame. Once no stroke is in progress and _timeOut seconds have passed,
 * FinishGrouping packs all finished strokes into one AnnotationFreehand for UGCManager and clears
 * the preview. All entry points return early when the tool is not IsMine().
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelmeTor.UnityApp
{
    public class FreeHandAnnotation : UserTool
    {
        [SerializeField]
        private GameObject _freeHandIndicator;

        [SerializeField]
        private FreeHandAnnotatorController _annoPreview;

        private bool _drawing = false;
        /// <summary>
        /// Points of the stroke being drawn. It is created in OnEnable, so it exists only for the
        /// owning instance.
        /// </summary>
        private List<Vector3> _currenVector3s = null;
        /// <summary>
        /// Written only by GetDrawPoint, so it reflects the most recent projected raycast. It must
        /// be read after calling GetDrawPoint.
        /// </summary>
        private bool hitFlag = false;

        /// <summary>
        /// Seconds left before finished strokes are grouped. Press and release reset it to
        /// FinishTimeOut, and setting it to -1 marks that grouping already fired.
        /// </summary>
        [SerializeField]
        private float _timeOut;

        /// <summary>
        /// Frames left in the window after a press during which a multi-touch cancels the stroke.
        /// </summary>
        private int cancelcounter = 0;
        private bool cancel = false;

        //Setting to tell between draw projected to the scene or at the tip of the controller/mouse
        private bool _drawProjected = false;

        public float FinishTimeOut = 1f;

        protected override void OnEnable()
        {
            base.OnEnable();

            if (!IsMine())
            {
                return;
            }

            _currenVector3s = new List<Vector3>();
            _drawing = false;

            // 3D UI not supporting on desktop
            if (!_isXR)
                return;

            _freeHandIndicator.SetActive(!OnUIOrLocked());
            _freeHandIndicator.transform.localPosition = _pointerManager.Origin.localPosition;
            _freeHandIndicator.transform.localRotation = _pointerManager.Origin.localRotation;
        }

        void Update()
        {
            if (!IsMine())
            {
                return;
            }

            // Re-read every frame, so switching modes takes effect during a stroke.
            _drawProjected = _toolManager.GetToolOption<bool>("DrawProjected");

            if (_isXR)
            {
                _freeHandIndicator.SetActive(!OnUIOrLocked() && !_drawProjected);
            }

            // Pointing at UI or being locked ends any stroke in progress while still letting the
            // grouping timeout run down.
            if (OnUIOrLocked())
            {
                _drawing = false;
                _annoPreview.FinishCurrentStroke();
                _currenVector3s.Clear();
                
                _timeOut -= Time.deltaTime;
                if(_timeOut <= 0 && _annoPreview.FinishedStrokes.Count > 0)
                {
                    _timeOut = -1;
                    FinishGrouping();
                }
                return;
            }

            if (!_drawing)
            {
                _timeOut -= Time.deltaTime;
                if(_timeOut <= 0 && _annoPreview.FinishedStrokes.Count > 0)
                {
                    _timeOut = -1;
                    FinishGrouping();
                }
                return;
            }
            else
            {
                // The window starts at floor(0.5 / deltaTime) frames, about half a second. At
                // deltaTime 0.016 that is 31 frames.
                if(cancelcounter>0)
                cancelcounter--;
                
                //for some reason, multiple touches still counts on first frame.
                if (!_isXR && Input.touches.Length > 1 && cancelcounter > 0)
                    cancel = true;

                // Reset clears every stroke in the preview, including finished ones that have not
                // been grouped yet.
                if (cancel)
                {
                    _drawing = false;
                    Reset();
                    cancel = false;
                    return;
                }
                if (!_drawProjected)
                {
                    // A point is appended only after the pointer moves more than 0.01 units from
                    // the last point. This relies on ButtonPressed always adding a start point
                    // when not projecting.
                    if ((GetDrawPoint() - _currenVector3s[_currenVector3s.Count - 1]).magnitude > 0.01f)
                    {
                        _currenVector3s.Add(GetDrawPoint());
                        _annoPreview.UpdateCurrentStroke(_currenVector3s.ToArray());
                    }
                }
                else
                {
                    var newPoint = GetDrawPoint();
                    // In projected mode every frame with a valid hit adds a point, with no
                    // distance filter; frames that miss add nothing.
                    if(hitFlag)
                    {
                        _currenVector3s.Add(newPoint);
                        _annoPreview.UpdateCurrentStroke(_currenVector3s.ToArray());
                    }
                }
            }
        }

        void OnDisable()
        {
            if (!IsMine())
            {
                return;
            }

            // Disabling the tool discards all preview strokes, so strokes not yet grouped are not
            // sent.
            Reset();

            if (!_isXR)
                return;

            _freeHandIndicator.SetActive(false);
        }

        public override void ButtonPressed(bool fromTouch)
        {
            base.ButtonPressed(fromTouch);

            if (!IsMine())
            {
                return;
            }

            _drawing = true;
            _currenVector3s.Clear();

            cancel = false;
            // The cancel window is measured in frames from the current frame time, not in seconds.
            cancelcounter = Mathf.FloorToInt(0.5f / Time.deltaTime);
            _annoPreview.NewStroke(true);
            // GetDrawPoint must run before hitFlag is tested, because it is what updates hitFlag
            // for this frame.
            var startPoint = GetDrawPoint();
            if (!_drawProjected || hitFlag)
            {
                _currenVector3s.Add(startPoint);
                _annoPreview.UpdateCurrentStroke(_currenVector3s.ToArray());
            }

            _timeOut = FinishTimeOut;
        }

        public override void ButtonReleased(bool fromTouch, bool cancel)
        {
            base.ButtonReleased(fromTouch, cancel);

            if (!IsMine())
            {
                return;
            }

            _drawing = false;

            var endPoint = GetDrawPoint();
            if (!_drawProjected || hitFlag)
            {
                _currenVector3s.Add(endPoint);
                _annoPreview.UpdateCurrentStroke(_currenVector3s.ToArray());
            }
            _annoPreview.FinishCurrentStroke();

            _currenVector3s.Clear();

            _timeOut = FinishTimeOut;
        }

        private void Reset()
        {
            _annoPreview.ResetAll();
        }

        /// <summary>
        /// Each stroke is flattened to x, y, z floats per point. For example, points (1,2,3) and
        /// (4,5,6) become [1,2,3,4,5,6]. The result is tagged with the app version and handed to
        /// UGCManager. The preview is cleared whether or not anything was sent.
        /// </summary>
        private void FinishGrouping()
        {
            if(_annoPreview.FinishedStrokes.Count > 0)
            {
                var newAnno = new WelmeTor.UGC.AnnotationFreehand();
                newAnno.props = new Dictionary<string, object>();
                newAnno.props.Add("version", Application.version);

                foreach (var stroke in _annoPreview.GetFinishedStrokesData())
                {
                    var floatArray = new List<float>(stroke.Count * 3);
                    for (int i = 0; i < stroke.Count; i++)
                    {
                        floatArray.Add(stroke[i].x);
                        floatArray.Add(stroke[i].y);
                        floatArray.Add(stroke[i].z);
                    }
                    newAnno.CoordLists.Add(floatArray);
                }

                UGCManager.Instance.CreateOrUpdate<WelmeTor.UGC.AnnotationFreehand>(newAnno);

            }

            _annoPreview.ResetAll();
        }

        /// <summary>
        /// Non-projected mode returns a point 0.18 units (XR) or 1.0 unit (desktop) along the
        /// pointer ray. Projected mode returns the hit point lifted 0.01 units along the surface
        /// normal, or Vector3.zero with hitFlag false when there is no valid hit.
        /// </summary>
        private Vector3 GetDrawPoint()
        {
            if(!_drawProjected)
            {
                Vector3 origin = _pointerManager.Origin.position;
                Vector3 direction = _pointerManager.GetRay().direction;
                return origin + direction * (_isXR ? 0.18f : 1.0f);
            }
            else
            {
                if (_pointerManager.GetRaycastHit(out var hit) && ValidHit(hit))
                {
                    hitFlag = true;
                    var offset = hit.normal * 0.01f;
                    return hit.point + offset;
                }
                else
                {
                    hitFlag = false;
                    return Vector3.zero;
                }
            }
        }
    }
}
