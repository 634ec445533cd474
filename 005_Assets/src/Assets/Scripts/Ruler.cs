/*
 * Shows a measurement between two points as a textured line, two end markers and a length label in
 * metres or in the feet form made by FractionConverter, chosen by the global "MetricSystem"
 * setting. SetupRuler stores the measured ends and draws them through UpdateRuler; each camera
 * pre-cull then resizes markers, label and line width by camera distance and turns the label to
 * face the camera or nearby walls found by raycasts. Rulers can publish their start, end and
 * midpoint into a static list shared by all rulers, which SnapCoord searches to snap a ray to an
 * existing point. Preview rulers skip the collider, and the hover and selection calls recolour
 * text and background.
 */
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using UniRx;

using System.Linq;

namespace WelmeTor.UnityApp {
    public class Ruler : MonoBehaviour, UserGenerateContent.HoverAndSelectionStyle {

        public GameObject Line;
        public GameObject Unit;
        public GameObject StartPoint;
        public GameObject EndPoint;
        public GameObject TextAnchor;
        public GameObject Collider;
        public GameObject SelectedHighlight;

        public bool Selection = false;
        /// <summary>
        /// True when this object has a RulerPreview or sits under a RulerSelection; such rulers
        /// never move or toggle the collider.
        /// </summary>
        private bool _isPreview = false;

        /// <summary>
        /// Set only by SetupRuler and read when the unit setting changes, so a direct UpdateRuler
        /// call does not change what that refresh shows.
        /// </summary>
        private Vector3 _inModelStartPosition;
        private Vector3 _inModelEndPosition;

        void Start() {
            _isPreview = GetComponent<RulerPreview>() || GetComponentInParent<RulerSelection>();
            // Rebuilds the label from the stored ends whenever "MetricSystem" changes, e.g. 1.2345
            // m shows as "1.235m" with the "0.000" format.
            ReactiveStruct.GetGlobalDict("Settings").GetValueAsObservable<bool>("MetricSystem").DistinctUntilChanged()
                .Subscribe((x) => {
                    if (x)
                    {
                        Unit.GetComponent<TextMeshPro>().text = Vector3.Magnitude(_inModelStartPosition-_inModelEndPosition).ToString("0.000") + "m";
                    } else {
                        Unit.GetComponent<TextMeshPro>().text = FeetConverter(Vector3.Magnitude(_inModelStartPosition - _inModelEndPosition));
                    }
                }).AddTo(this);

            // Polled each frame once a local user exists; on each change of the welcome-room flag
            // the ruler is hidden inside the room and shown outside, unless `Selection` is set.
            Observable.EveryUpdate().Where((x) => User.LocalInstance != null).Select((x) => User.LocalInstance.InWelcomeRoom).DistinctUntilChanged().Where((_) => !Selection).Subscribe((x) => {
                SetActive(!x);
            }).AddTo(this);
        }

        /// <summary>
        /// The handler is attached only while enabled, so disabled rulers do no pre-cull work.
        /// </summary>
        protected void OnEnable()
        {
            CameraPreCull.onPreCull += OnPreCull;
        }

        protected void OnDisable()
        {
            CameraPreCull.onPreCull -= OnPreCull;
        }

        protected void OnDestroy()
        {
            RemoveSnapPonts();
        }

        /// <summary>
        /// Draws the given ends; it does not update the stored in-model ends.
        /// </summary>
        public void UpdateRuler (Vector3 startPointPosition, Vector3 endPointPosition) {
            Line.GetComponent<LineRenderer>().SetPositions(new Vector3[2] { startPointPosition, endPointPosition});
            // The texture repeats 3 times per unit of length, e.g. a 2 m ruler tiles it 6 times.
            Line.GetComponent<LineRenderer>().material.mainTextureScale = new Vector2(Mathf.Abs(Vector3.Magnitude(endPointPosition - startPointPosition)) * 3, 1);
            Line.transform.position = (endPointPosition + startPointPosition) * 0.5f;
            
            // set text
            Unit.GetComponent<TextMeshPro>().text = ReactiveStruct.GetGlobalValue<bool>("Settings", "MetricSystem") ? Vector3.Magnitude(startPointPosition-endPointPosition).ToString("0.000") + "m" : FeetConverter(Vector3.Magnitude(startPointPosition - endPointPosition));
            
            // Get text anchor
            TextAnchor.transform.position = startPointPosition + ((endPointPosition - startPointPosition) * 0.5f);
            TextAnchor.transform.right = (endPointPosition - startPointPosition).normalized;
            // Flips the label's right axis so its y is never negative, e.g. a line from (0,1,0) to
            // (0,0,0) gives right (0,-1,0), flipped to (0,1,0).
            TextAnchor.transform.right = TextAnchor.transform.right.y >= 0 ? TextAnchor.transform.right : -TextAnchor.transform.right;
            if(!_isPreview) Unit.transform.localPosition = new Vector3 (0, 0, 0.01f);

            // set point
            StartPoint.transform.position = startPointPosition;
            EndPoint.transform.position = endPointPosition;

            //Set Collider
            if(_isPreview) return;

            Collider.transform.position = TextAnchor.transform.position;
            Collider.transform.up = (endPointPosition - startPointPosition).normalized;
            // The collider sits at the midpoint with its up axis along the line and a y scale of
            // half the length plus 0.01, e.g. 1.01 for a 2 m ruler.
            Collider.transform.localScale = new Vector3(0.1f, ((endPointPosition - startPointPosition).magnitude / 2f) + 0.01f, 0.1f);
        }

        public void SetActive (bool option) {
            // Returns without toggling anything if any of these four objects is missing.
            if (EndPoint == null || Unit == null || StartPoint == null || Line == null) { return; }

            EndPoint.SetActive(option);
            TextAnchor.SetActive(option);
            StartPoint.SetActive(option);
            Line.SetActive(option);

            if(_isPreview) return;

            Collider.SetActive(option);
        }

        /// <summary>
        /// Index of this ruler's first of three consecutive slots in GlobalSnap, or -1 when it has
        /// none.
        /// </summary>
        private int _GlobalSnapId = -1;

        /// <summary>
        /// Stack of freed block indexes; the most recently freed block is reused first.
        /// </summary>
        static private List<int> GlobalSnapFreeId = new List<int>();

        /// <summary>
        /// Each ruler block holds start, end and midpoint, with w holding the marker size written
        /// in OnPreCull; freed slots hold negative infinity.
        /// </summary>
        public static List<Vector4> GlobalSnap = new List<Vector4>();

        public void AddSnapPoints()
        {
            // Releasing first means a ruler holds at most one block; calling this again rewrites
            // its points into a block instead of adding another.
            RemoveSnapPonts();
            if (GlobalSnapFreeId.Count > 0) {
                int last = GlobalSnapFreeId.Count - 1;
                _GlobalSnapId = GlobalSnapFreeId[last];
                GlobalSnapFreeId.RemoveAt(last);
            } else {
                // With no free block a new one of three slots is appended, e.g. the first ruler
                // gets index 0 and the second index 3.
                _GlobalSnapId = GlobalSnap.Count;
                GlobalSnap.Add(new Vector4(0, 0, 0, 0));
                GlobalSnap.Add(new Vector4(0, 0, 0, 0));
                GlobalSnap.Add(new Vector4(0, 0, 0, 0));
            }
            // The Vector3 to Vector4 conversion sets w to 0 until the next pre-cull writes the
            // marker size.
            GlobalSnap[_GlobalSnapId] = StartPoint.transform.position;
            GlobalSnap[_GlobalSnapId+1] = EndPoint.transform.position;
            GlobalSnap[_GlobalSnapId+2] = 0.5f*(GlobalSnap[_GlobalSnapId] + GlobalSnap[_GlobalSnapId + 1]);
        }

        public void RemoveSnapPonts() {
            if (_GlobalSnapId != -1) {
                GlobalSnapFreeId.Add(_GlobalSnapId);
                // Slots are kept so other rulers' indexes stay valid; negative infinity gives an
                // infinite distance that the range test in SnapCoord rejects.
                GlobalSnap[_GlobalSnapId] = Vector4.negativeInfinity;
                GlobalSnap[_GlobalSnapId + 1] = Vector4.negativeInfinity;
                GlobalSnap[_GlobalSnapId + 2] = Vector4.negativeInfinity;
                _GlobalSnapId = -1;
            }
        }

        public void SetupRuler(Vector3 start, Vector3 end) {
            _inModelStartPosition = start;
            _inModelEndPosition = end;
            UpdateRuler(start,end);
        }
        
        /// <summary>
        /// Runs before each camera renders, so sizes and label orientation follow the camera
        /// currently drawing.
        /// </summary>
        void OnPreCull()
        {
            Vector3 Direction = StartPoint.transform.position - EndPoint.transform.position;
            float Length = Direction.magnitude;
            float CameraDistance = (TextAnchor.transform.position - Camera.current.transform.position).magnitude;
            // Sizes grow with camera distance divided by 1.5, bounded by a cap tied to length;
            // e.g. at distance 3 a 2 m ruler gets point size 0.05, while a 0.2 m ruler is capped
            // at 0.4, giving 0.02.
            float PointSize = 0.05f*Mathf.Clamp(CameraDistance/1.5f,0.1f,Mathf.Min(Length*2f,1f));
            // The label cap rises from 0.2 to 1 as length goes from 0 to 1, e.g. a 0.5 m ruler
            // caps at 0.6.
            float TextSize = Mathf.Clamp(CameraDistance / 1.5f, 0.1f, Mathf.Lerp(0.2f,1f,Mathf.Clamp01(Length)));
            float LineWidth = Mathf.Clamp(CameraDistance / 1.5f, 0.1f, 1f);

            // Change snapping points size w components
            if (_GlobalSnapId != -1) {
                // Keeps the published snap sizes equal to the drawn marker size for this camera.
                GlobalSnap[_GlobalSnapId] = ReplaceW(GlobalSnap[_GlobalSnapId], PointSize);
                GlobalSnap[_GlobalSnapId + 1] = ReplaceW(GlobalSnap[_GlobalSnapId + 1], PointSize);
                GlobalSnap[_GlobalSnapId + 2] = ReplaceW(GlobalSnap[_GlobalSnapId + 2], PointSize);
            }

            TextAnchor.transform.localScale = Vector3.one*0.5f*TextSize;
            StartPoint.transform.localScale = Vector3.one*PointSize;
            EndPoint.transform.localScale = Vector3.one*PointSize;
            Line.GetComponent<LineRenderer>().widthMultiplier = LineWidth;
            // Updating Ruler Text positions and orientation
            List<Vector3> Normals = FindNormal(Camera.current);
            RulerTextRotator Rotator = GetComponentInChildren<RulerTextRotator>(true);
            // The rotator sits 0.02 from the line centre toward the camera, measured in the plane
            // perpendicular to the ruler.
            Rotator.transform.position = Line.GetComponent<LineRenderer>().transform.position + Vector3.ProjectOnPlane(Camera.current.transform.position-Line.GetComponent<LineRenderer>().transform.position,(StartPoint.transform.position - EndPoint.transform.position).normalized).normalized*0.02f;
            // Rulers shorter than 0.5 move the label 0.175 down so it does not cover the short
            // line.
            if (Length < 0.5f) {
                TextAnchor.GetComponentInChildren<RectTransform>().transform.localPosition = new Vector3(0, -0.175f, 0.02f);
                TextAnchor.GetComponentInChildren<RoundedQuadMesh>().transform.localPosition = new Vector3(0, 0f, -0.02f);
            }
            else
            {    
                TextAnchor.GetComponentInChildren<RectTransform>().transform.localPosition = new Vector3(0, 0f, 0.02f);
                TextAnchor.GetComponentInChildren<RoundedQuadMesh>().transform.localPosition = new Vector3(0, 0f, -0.02f);
            }
            if (Rotator != null) {
                if (Normals.Count == 0) { // If there are no normals nearby, orient the text to point toward the camera
                    Rotator.myonPreCull();
                }
                else if (Normals.Count == 1) { // If there is one normal nearby, orient the text normal to the normal
                    Rotator.transform.LookAt(Line.transform.position + Normals[0], RulerUp(Normals[0], Camera.current));
                }
                else { // If there are two normals, orient the text to the normal that best faces the camera and shift for overlap avoidence
                    // With several walls, the label faces the normal with the largest dot product
                    // with the direction to the camera.
                    Vector3 idealVector = Camera.current.transform.position - Line.transform.position;
                    Vector3 targetNormal = Normals[0];
                    int mainNormalIndex = 0;
                    float largestDot = float.NegativeInfinity;
                    for(int i = 0; i < Normals.Count; i++) {
                        if (Vector3.Dot(idealVector, Normals[i]) > largestDot) {
                            largestDot = Vector3.Dot(idealVector, Normals[i]);
                            targetNormal = Normals[i];
                            mainNormalIndex = i;
                        }
                    }
                    Rotator.transform.LookAt(Line.transform.position + targetNormal, RulerUp(targetNormal, Camera.current));
                    // Shift the anchor
                    Vector3 shift = Vector3.zero;
                    // Each other normal that is not nearly opposite (dot above -0.1) pushes the
                    // label away from that wall by 0.175 times the label scale, using its part in
                    // the chosen normal's plane.
                    for (int i = 0; i < Normals.Count; i++) {
                        float d = Vector3.Dot(Normals[i], targetNormal);
                        if(i != mainNormalIndex && d > -0.1) {
                            shift += (d.Equals(0) ? Normals[i].normalized : Vector3.ProjectOnPlane(Normals[i], targetNormal))*0.175f*TextAnchor.transform.localScale.y;
                        }
                    }
                    TextAnchor.GetComponentInChildren<RectTransform>().transform.position = Rotator.transform.position + shift;
                    TextAnchor.GetComponentInChildren<RoundedQuadMesh>().transform.localPosition = new Vector3(0, 0, -0.02f);
                }

            }

        }


        private Material bugfixTempMaterial = null; // underlying bug where you can't change text color of a material instance
        /// <summary>
        /// The text material is copied from the shared material once and reused; the background,
        /// markers and line use each renderer's own material instance.
        /// </summary>
        private void setColors(Color text, Color bg) {
            Transform TextTransform = TextAnchor.transform.Find("RotateAnchor/DistanceText");
            if (bugfixTempMaterial == null) {
                bugfixTempMaterial = new Material(TextTransform.GetComponent<MeshRenderer>().sharedMaterial);
            }
            bugfixTempMaterial.SetColor("_FaceColor", text);
            bugfixTempMaterial.SetFloat("_FaceDilate", -0.2f);
            TextTransform.GetComponent<MeshRenderer>().material = bugfixTempMaterial;

            TextAnchor.transform.Find("RotateAnchor/DistanceText/TagBackground").GetComponent<MeshRenderer>().material.SetColor("_Color", bg);
            StartPoint.GetComponent<MeshRenderer>().material.SetColor("_Color", bg);
            EndPoint.GetComponent<MeshRenderer>().material.SetColor("_Color", bg);
            Line.GetComponent<LineRenderer>().material.SetColor("_Color", bg);
        }

        /// <summary>
        /// Builds the up vector for LookAt from the wall normal and the ruler direction.
        /// </summary>
        private Vector3 RulerUp(Vector3 normal, Camera cam) {
            Vector3 right = RulerRight(cam);
            // A ruler with zero length has no direction, so the camera's right projected onto the
            // wall plane is used instead.
            if(right.magnitude < 0.0001) {
                right = Vector3.ProjectOnPlane(cam.transform.right, normal);
            } else if(Mathf.Abs(Vector3.Dot(right, Vector3.up)) > 0.99f) {
                right = Vector3.up;
            }
            return Vector3.ProjectOnPlane(Vector3.Cross(normal, right).normalized, right);
        }

        /// <summary>
        /// Returns the ruler direction turned to agree with the camera's right axis, so text built
        /// on it reads left to right.
        /// </summary>
        private Vector3 RulerRight(Camera cam) {
            Vector3 Direction = StartPoint.transform.position - EndPoint.transform.position;
            return Vector3.Dot(cam.transform.right, Direction) < 0 ? -Direction.normalized : Direction.normalized;
        }

        private static Vector4 ReplaceW(Vector4 v, float w) {
            return new Vector4(v.x, v.y, v.z, w);
        }

        /// <summary>
        /// Returns the snap point in the ray's direction with the smallest angle that lies no
        /// farther than dist + 0.15 from the ray origin, and its size in snapPointSize; otherwise
        /// it returns the point dist along the ray with size 0.
        /// </summary>
        public static Vector3 SnapCoord(Ray ray, float dist, out float snapPointSize) {
            int Count = GlobalSnap.Count;
            Vector3 position = ray.origin+ray.direction*dist;
            float BestDot = -2;
            Vector4 best = Vector4.zero;
            for (int i = 0; i < Count; i++) {
                Vector4 SnapPoint = GlobalSnap[i];
                // Points within 0.02 of the current best are compared by w instead of by angle.
                Vector3 fullposition = SnapPoint;
                Vector3 diffToSnap = fullposition - ray.origin;
                float magDiffToSnap = diffToSnap.magnitude;
                diffToSnap /= magDiffToSnap;
                float dot = Vector3.Dot(diffToSnap, ray.direction);
                bool areTheyTheSamePoint = ((Vector3)best - fullposition).sqrMagnitude < 0.0004f; // 0.02*0.02;
                if ((areTheyTheSamePoint && SnapPoint.w > best.w) || (!areTheyTheSamePoint && dot > BestDot)) { 
                        // if they are the same point, keep the higher priority (point > line > centroid), otherwise keep the
                        // closest point to the ray
                    if (magDiffToSnap < dist + 0.15f) {
                        BestDot = dot;
                        best = SnapPoint;
                    }
                }
            }
            // Snapping needs an angle under 2 degrees, e.g. a dot of 0.9995 is about 1.81 degrees
            // and snaps; with an empty list BestDot stays -2, Acos gives NaN and the plain ray
            // point is returned.
            if (Mathf.Acos(BestDot) * 57.29578f < 2f)
            {
                snapPointSize = best.w;
                return best;
            }
            snapPointSize = 0;
            return position;
        }

        /// <summary>
        /// Casts four short rays on the "Inspection" layer from just in front of the ruler centre,
        /// along the label's up, down, forward and back axes, each 0.3 times the label scale long.
        /// </summary>
        private List<Vector3> FindNormal(Camera cam) // get the normals of walls near the ruler
        {
            List<Vector3> res = new List<Vector3>();
            Vector3 startpoint = Line.GetComponent<LineRenderer>().transform.position;
            Vector3 rayDirection = Vector3.ProjectOnPlane(cam.transform.position - startpoint, (StartPoint.transform.position - EndPoint.transform.position).normalized).normalized*0.02f;
            startpoint += rayDirection;
            int mask = LayerMask.GetMask("Inspection");

            // Raycast towards front/back of the ruler
            RaycastHit hit;
            if (RaycastWrapper.Raycast(startpoint, TextAnchor.transform.up, out hit, 0.3f * TextAnchor.transform.localScale.y, mask)) {
                bool addNormal = true;
                Vector3 normal = hit.normal;
                // Each normal is flipped to face the cast origin, so it always points back toward
                // the ruler side.
                if (Vector3.Dot(normal, startpoint - hit.point) < 0) { normal = -normal; }
                foreach(Vector3 res2 in res) {
                    // A normal within a dot of 0.8 of one already kept is dropped, so the list
                    // holds between zero and four distinct directions.
                    if (Vector3.Dot(res2, normal) > 0.8f) {
                        addNormal = false;
                    }
                }
                if (addNormal) {
                    res.Add(normal);
                }
            }
            if (RaycastWrapper.Raycast(startpoint, -TextAnchor.transform.up, out hit, 0.3f * TextAnchor.transform.localScale.y, mask)) {
                bool addNormal = true;
                Vector3 normal = hit.normal;
                if (Vector3.Dot(normal, startpoint - hit.point) < 0) { normal = -normal; }
                foreach (Vector3 res2 in res) {
                    if (Vector3.Dot(res2, normal) > 0.8f) {
                        addNormal = false;
                    }
                }
                if (addNormal) {
                    res.Add(normal);
                }
            }

            // Raycast towards left/right of the ruler
            if (RaycastWrapper.Raycast(startpoint, TextAnchor.transform.forward, out hit, 0.3f * TextAnchor.transform.localScale.y, mask)) {
                bool addNormal = true;
                Vector3 normal = hit.normal;
                if (Vector3.Dot(normal, startpoint - hit.point) < 0) { normal = -normal; }
                foreach (Vector3 res2 in res) {
                    if (Vector3.Dot(res2, normal) > 0.8f) {
                        addNormal = false;
                    }
                }
                if (addNormal) {
                    res.Add(normal);
                }
            }
            if (RaycastWrapper.Raycast(startpoint, -TextAnchor.transform.forward, out hit, 0.3f * TextAnchor.transform.localScale.y, mask)) {
                bool addNormal = true;
                Vector3 normal = hit.normal;
                if (Vector3.Dot(normal, startpoint - hit.point) < 0) { normal = -normal; }
                foreach (Vector3 res2 in res) {
                    if (Vector3.Dot(res2, normal) > 0.8f) {
                        addNormal = false;
                    }
                }
                if (addNormal) {
                    res.Add(normal);
                }
            }
            return res;

        }

        #region HOVERANDSELECTIONSTYLE

        /// <summary>
        /// Defaults shared by all rulers for hover and selection colouring.
        /// </summary>
        private static float defaultTextOpacity = 1f;
        private static float defaultBackgroundOpacity = 0.5f;
        private static Color panelColor = new Color(0.101960786f, 0.101960786f, 0.101960786f, 0.5f);
        public void SetHoverIntensity(float value, bool hovering, bool hoverStart, bool hoverEnd, Vector3 point)
        {
            // Value 0 gives white text and 0.5 background alpha, value 1 gives orange text and
            // 0.85 alpha; unclamped lerps extrapolate values outside 0 to 1.
            Color textColor = Color.LerpUnclamped(RenderTools.ReplaceAlpha(Color.white, defaultTextOpacity), RenderTools.WelmeTorOrange, value);
            Color bgColor = RenderTools.ReplaceAlpha(panelColor, Mathf.LerpUnclamped(defaultBackgroundOpacity, 0.85f, value));
            setColors(textColor, bgColor);
            SelectedHighlight.SetActive(false);
        }

        /// <summary>
        /// Selection paints orange text on a background halfway between orange and the dark panel
        /// colour, and deselection restores white on the panel colour at 0.85 alpha.
        /// </summary>
        public void SetSelectedState(bool isSelected)
        {
            Color normalTextColor = RenderTools.ReplaceAlpha(Color.white, defaultTextOpacity);
            Color normalBGColor = RenderTools.ReplaceAlpha(panelColor, 0.85f);
            if (isSelected) {
                setColors(RenderTools.WelmeTorOrange, Color.Lerp(RenderTools.WelmeTorOrange, normalBGColor, 0.5f));

            }
            else {
                setColors(normalTextColor, normalBGColor);
            }
            SelectedHighlight.SetActive(false);
        }

        public void BuildUI(RectTransform root)
        {
        }

        public void ClearUI(RectTransform root)
        {
        }
        #endregion

        /// <summary>
        /// Passes the metre value as text to FractionConverter, which rewrites it in place; the
        /// returned string is whatever that call leaves.
        /// </summary>
        private string FeetConverter(float _meters)
        {
            string _tempString = _meters.ToString();
            FractionConverter.ReformatForFeetAndInches(ref _tempString, true);
            return _tempString;
        }
    }
}
