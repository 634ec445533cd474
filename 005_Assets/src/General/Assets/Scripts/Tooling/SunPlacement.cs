/*
 * Lets the local user turn the sun's compass heading and elevation by dragging the pointer, and
 * writes each change to both the global render control and the session properties. If nothing is
 * hit at press time, the drag runs in relative mode: frame-to-frame changes in pointer direction
 * become sun angle changes. Otherwise a beam with an arrowhead is laid along the sun direction
 * through the hovered point, and one of its ends follows the pointer. Hover frames in Update
 * choose the beam ends and take a snapshot of the sun state. ButtonPressed fixes the drag plane
 * and opens a realtime shadow section, drag frames derive new angles from the snapshot, and
 * ButtonReleased closes the section.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using WelmeTor.UnityApp;

namespace WelmeTor.UnityApp
{
    public class SunPlacement : UserTool
    {
        #region Variables

        [SerializeField]
        private Material SunPlacementBeam;

        /// <summary>
        /// True from ButtonPressed until ButtonReleased; while it is set, Update keeps working even
        /// when the pointer is over UI.
        /// </summary>
        private bool _isPressed;
        /// <summary>
        /// Pointer direction from the previous relative-mode frame; each drag frame turns the
        /// change from it into compass and elevation deltas and then replaces it.
        /// </summary>
        private Vector3 _lastDir = Vector3.forward;
        private GameObject _beam;

        private GameObject _arrowHeadPart1;
        private GameObject _arrowHeadPart2;
        private GameObject _sphere;

        private Material _mat;
        /// <summary>
        /// Beam endpoints: index 0 is the tail and index 1 carries the arrowhead; the hovered
        /// surface point always sits at the end that _dragWhichPoint selects.
        /// </summary>
        private Vector3[] _sunLine = new Vector3[2];
        /// <summary>
        /// Sun direction, elevation and compass captured on every hover frame; a drag measures
        /// against these, so each drag frame gives a total change since the press rather than
        /// adding per-frame steps.
        /// </summary>
        private Vector3 _lastNonPressedSunDir = Vector3.zero;
        private IDisposable _realtimeShadow;
        /// <summary>
        /// -1 while no beam is shown, otherwise the _sunLine index that follows the pointer; it is
        /// chosen on hover frames and kept for the whole press.
        /// </summary>
        private int _dragWhichPoint = -1;

        /// <summary>
        /// Plane that the dragged end is projected onto, and the cap on how far along the pointer
        /// ray that end may go; both are fixed in ButtonPressed.
        /// </summary>
        private Plane _pressedPlane;
        private float _maxPlaneDist;
        private float _lastNonPressedSunElevation;
        private float _lastNonPressedCompass;

        #endregion

        #region Functions

        /// <summary>
        /// Set in ButtonPressed when its raycast misses; the first Update after release clears it.
        /// </summary>
        private bool usingRelativeSunplacement;

        //In reference to unity cylinder
        private GameObject createCylinderWithoutCollider(Material mat)
        {
            // The collider is destroyed so these display-only objects have no physics presence;
            // Unity defers Destroy to the end of the frame.
            GameObject newObj = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            newObj.GetComponent<MeshRenderer>().material = mat;
            Destroy(newObj.GetComponent<Collider>());
            return newObj;
        }

        private void arrangeUnityCylinderAsLineSegment(GameObject o, Vector3 v1, Vector3 v2, float radius)
        {
            // Unity's cylinder primitive is 2 units tall along local Y with diameter 1, so the
            // object is centred on the midpoint, LookRotation aims Z along v1→v2 and the 90° X
            // turn puts local Y on that line, and Y is scaled by half the length. Example: v1
            // (0,0,0), v2 (0,0,4), radius 0.1 give position (0,0,2) and scale (0.1,2,0.1).
            o.transform.position = (v2 + v1) * 0.5f;
            o.transform.rotation = Quaternion.LookRotation((v2 - v1).normalized) * Quaternion.Euler(90.0f, 0.0f, 0.0f);
            o.transform.localScale = new Vector3(radius, (v2 - v1).magnitude * 0.5f, radius);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!IsMine()) { return; }

            // A per-instance copy, so the highlight values set in Update do not change the shared
            // SunPlacementBeam asset.
            _mat = new Material(SunPlacementBeam);
            _beam = createCylinderWithoutCollider(_mat);
            _arrowHeadPart1 = createCylinderWithoutCollider(_mat);
            _arrowHeadPart2 = createCylinderWithoutCollider(_mat);
            _sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            _sphere.GetComponent<MeshRenderer>().material = _mat;
            Destroy(_sphere.GetComponent<Collider>());

            SetRaycastLayers(new List<string>() { "Inspection" });
        }

        protected void OnDisable()
        {
            if (!IsMine()) { return; }

            WelmeTorRenderControl vrrender = WelmeTorRenderControl.GetGlobalInstance();
            // Closes any shadow section still open and destroys the helper objects; the fields are
            // nulled so the null checks stay accurate if the tool is disabled again.
            if (_realtimeShadow != null)
            {
                _realtimeShadow.Dispose();
            }
            if (_beam != null)
            {
                Destroy(_beam);
                _beam = null;
            }
            if (_arrowHeadPart1 != null)
            {
                Destroy(_arrowHeadPart1);
                _arrowHeadPart1 = null;
            }
            if (_arrowHeadPart2 != null)
            {
                Destroy(_arrowHeadPart2);
                _arrowHeadPart2 = null;
            }
            if (_sphere != null)
            {
                Destroy(_sphere);
                _sphere = null;
            }
        }

        public override void ButtonReleased(bool fromTouch, bool cancel)
        {
            // Ends the realtime shadow section opened in ButtonPressed; with _isPressed false, the
            // next Update goes back to hover handling and leaves relative mode.
            if (_realtimeShadow != null)
            {
                _realtimeShadow.Dispose();
            }


            _isPressed = false;
        }


        public override void ButtonPressed(bool fromTouch)
        {
            // A press without a release in between: a release is synthesised so the earlier shadow
            // section is disposed before the reference is overwritten.
            if (_isPressed)
            {
                Debug.LogError("Input handling error, missing ButtonReleased from previous event");
                ButtonReleased(fromTouch, false);
            }

            _realtimeShadow = WelmeTorRenderControl.GetGlobalInstance().StartRealTimeShadowSection("sunplacement");
            Ray ray = _pointerManager.GetRay(false);

            _isPressed = true;
            _lastDir = ray.direction;

            RaycastHit hit;
            bool isAnythingHit = Raycast(out hit);
            // A miss selects relative mode. A hit selects beam mode, and the beam ends and
            // _dragWhichPoint used from here on come from the latest hover frame in Update, not
            // from this hit.
            usingRelativeSunplacement = !isAnythingHit;

            if (isAnythingHit)
            {
                // Example: an estimate of 10 gives 60; 3 gives 18, clamped up to 35; 40 gives 240,
                // clamped down to 150.
                WelmeTorRenderControl.GetGlobalInstance().RealtimeShadowDistance = Mathf.Clamp(EstimateApproxDistance() * 6.0f, 35.0f, 150.0f);


                // Surfaces within 80° of horizontal give a plane along the surface, with a cap of
                // three times the hit distance (hit at 5 → cap 15). Steeper surfaces give a plane
                // through the hit facing the pointer, with a cap large enough to act as unbounded.
                if (Vector3.Angle(hit.normal, Vector3.up) < 80.0f)
                {
                    _pressedPlane = new Plane(hit.normal, hit.point);
                    _maxPlaneDist = (hit.point - ray.origin).magnitude * 3.0f;
                }
                else
                {
                    _pressedPlane = new Plane(-ray.direction, hit.point);
                    _maxPlaneDist = 100000000.0f;
                }
            }
        }

        void Update()
        {
            if (!IsMine()) { return; }

            if (!_isPressed)
            {
                // Applies only while not pressed, so a drag keeps going when the pointer crosses
                // UI.
                if (OnUIOrLocked())
                {
                    _beam.SetActive(false);
                    _arrowHeadPart1.SetActive(false);
                    _arrowHeadPart2.SetActive(false);
                    _sphere.SetActive(false);
                    return;
                }
            }

            WelmeTorRenderControl vrrender = WelmeTorRenderControl.GetGlobalInstance();

            bool pointvisible = false;
            Ray ray = _pointerManager.GetRay(false);

            if (usingRelativeSunplacement)
            {
                if (_isPressed)
                {
                    Vector3 newDir = ray.direction;

                    //Also compute direction based on compass .
                    float deltacompass    = (Mathf.Atan2(_lastDir.z, _lastDir.x) - Mathf.Atan2(newDir.z, newDir.x)) * 57.29578f;
                    // For unit vectors, Atan2(z, x) gives the heading in the horizontal plane and
                    // Acos(y) the angle from straight up, both in radians; the factor converts
                    // them to degrees. Example: y going from 0 (90°) to 0.5 (60°) gives +30,
                    // raising the sun.
                    float deltaelevation = (Mathf.Acos(_lastDir.y) - Mathf.Acos(newDir.y)) * 57.29578f;

                    // C#'s % keeps the dividend's sign: 350 + 20 gives 10, but 5 - 15 stays -10.
                    vrrender.Compass = (vrrender.Compass + deltacompass) % 360.0f;
                    // Elevation is kept within 0..90 by clamping the fraction; 80 + 20 gives 1.11,
                    // clamped to 1, which becomes 90.
                    vrrender.SunElevation = Mathf.Clamp01((vrrender.SunElevation / 90.0f + deltaelevation / 90.0f)) * 90.0f;

                    SessionManager.Instance.UpdateSessionProperty<float>(SessionManager.KEY_SUN_COMPASS, vrrender.Compass);
                    SessionManager.Instance.UpdateSessionProperty<float>(SessionManager.KEY_SUN_ELEVATION, vrrender.SunElevation);

                    _lastDir = newDir;
                }
                else
                {
                    // The first hover frame after a relative drag switches back to beam mode.
                    usingRelativeSunplacement = false;
                }
            }
            else
            {
                RaycastHit otherHit;
                bool isAnythingHit = Raycast(out otherHit);

                Vector3 sundir = vrrender.GetSunDirection();

                // Uses this frame's hit; on a miss, otherHit is the default struct, whose point is
                // the origin.
                float distancefrompointertohit = (ray.origin - otherHit.point).magnitude;
                Vector3 orbitalcentertolookat = otherHit.point;

                if (_isPressed && _dragWhichPoint != -1)
                {
                    // Plane.Raycast returns false when the ray is parallel to the plane or points
                    // away from it; the end is then placed at the cap distance.
                    if (_pressedPlane.Raycast(ray, out float distToPlane))
                    {
                        distToPlane = Mathf.Min(distToPlane, _maxPlaneDist);
                    }
                    else
                    {
                        distToPlane = _maxPlaneDist;
                    }

                    // Only the selected end moves; the other stays where the last hover frame put
                    // it.
                    _sunLine[_dragWhichPoint] = ray.origin + ray.direction * distToPlane;

                    Vector3 newSunDir = (_sunLine[1] - _sunLine[0]).normalized;

                    //calc how much the direction of _beam changes and change sun direction accordingly to mimic dragging.
                    //Also compute direction based on compass .

                    float deltacompass = (Mathf.Atan2(_lastNonPressedSunDir.z, _lastNonPressedSunDir.x) - Mathf.Atan2(newSunDir.z, newSunDir.x)) * 57.29578f;
                    // Measured from the snapshot, not from the previous frame. The elevation sign
                    // is the opposite of relative mode because here the beam is dragged rather
                    // than the view direction.
                    float deltaelevation = -(Mathf.Acos(_lastNonPressedSunDir.y) - Mathf.Acos(newSunDir.y)) * 57.29578f;

                    // Starts from the snapshot compass, so repeated frames do not accumulate.
                    vrrender.Compass = (_lastNonPressedCompass + deltacompass) % 360.0f;
                    vrrender.SunElevation = Mathf.Clamp01((_lastNonPressedSunElevation / 90.0f + deltaelevation / 90.0f)) * 90.0f;

                    SessionManager.Instance.UpdateSessionProperty<float>(SessionManager.KEY_SUN_ELEVATION, vrrender.SunElevation);
                    SessionManager.Instance.UpdateSessionProperty<float>(SessionManager.KEY_SUN_COMPASS, vrrender.Compass);
                }
                else
                {
                    // Hover pass: collapse the beam onto the hit and clear the selection; only a
                    // valid hit that is not over UI picks an end below.
                    _sunLine[0] = orbitalcentertolookat;
                    _sunLine[1] = orbitalcentertolookat;
                    _dragWhichPoint = -1;

                    // For some reason isAnythingHit == false when the point is in the window, so OnUIOrLocked() is required
                    if (isAnythingHit && !OnUIOrLocked())
                    {
                        // Beam length is 0.38 of the pointer-to-hit distance; a hit 10 away gives
                        // 3.8.
                        float distancefromcenter = distancefrompointertohit * 0.38f;

                        // If the normal is more than 90° from the sun direction, the hovered point
                        // becomes the head (end 1). The tail is found by casting onward along
                        // -sundir from a point that distance back, and that start point is used if
                        // the cast misses. Otherwise the hovered point is the tail and the head is
                        // placed that distance along +sundir.
                        if (Vector3.Angle(otherHit.normal, sundir) > 90.0f)
                        {
                            _dragWhichPoint = 1;

                            if (Raycast(orbitalcentertolookat - sundir * distancefromcenter, -sundir, out otherHit))
                            {
                                _sunLine[1 - _dragWhichPoint] = otherHit.point;
                            }
                            else
                            {
                                _sunLine[1 - _dragWhichPoint] = orbitalcentertolookat - sundir * distancefromcenter;
                            }
                        }
                        else
                        {
                            _dragWhichPoint = 0;

                            _sunLine[1 - _dragWhichPoint] = orbitalcentertolookat + sundir * distancefromcenter;
                        }
                    }

                    // Refreshed on every hover frame; the last values before a press are the drag
                    // baseline.
                    _lastNonPressedSunDir = sundir;
                    _lastNonPressedSunElevation = vrrender.SunElevation;
                    _lastNonPressedCompass = vrrender.Compass;
                }

                if (_dragWhichPoint != -1)
                {
                    pointvisible = true;

                    //calc visual size relative to ray distance.
                    float d = (_sunLine[1] - ray.origin).magnitude;
                    // Sizes scale with d, the distance from the ray origin to the arrowhead; at d
                    // = 10 the cylinder scale is 0.08.
                    float cylinderRadius = 0.008f;
                    float arrowLengthFactor = 0.05f;
                    arrangeUnityCylinderAsLineSegment(_beam, _sunLine[0], _sunLine[1], cylinderRadius * d);
                    Vector3 direction_ = (_sunLine[1] - _sunLine[0]).normalized;
                    Vector3 towardsCam = (_sunLine[1] - ray.origin).normalized;
                    // A vector perpendicular to both the beam and the line to the viewer, so the
                    // arrowhead barbs spread sideways on screen.
                    Vector3 vecTowardCam = Vector3.Cross(direction_, towardsCam).normalized;
                    _mat.SetVector("_HighlightPosition", new Vector4(_sunLine[_dragWhichPoint].x, _sunLine[_dragWhichPoint].y, _sunLine[_dragWhichPoint].z, 0.0f));
                    // At d = 10, the highlight size is 0.25 in the welcome room and 2.5 elsewhere.
                    _mat.SetFloat("_HighlightSize", 0.5f * d * (_user.InWelcomeRoom ? 0.05f : 0.5f));
                    // Each barb runs from the head 0.05·d back along the beam and 0.025·d to one
                    // side; at d = 10 that is 0.5 back and 0.25 sideways.
                    arrangeUnityCylinderAsLineSegment(_arrowHeadPart1, _sunLine[1], _sunLine[1] + (vecTowardCam * arrowLengthFactor * 0.5f - arrowLengthFactor * direction_) * d, cylinderRadius * d);
                    arrangeUnityCylinderAsLineSegment(_arrowHeadPart2, _sunLine[1], _sunLine[1] + (-vecTowardCam * arrowLengthFactor * 0.5f - arrowLengthFactor * direction_) * d, cylinderRadius * d);
                    // The sphere follows this frame's hit point and is shown only while the tail
                    // is the selected end.
                    _sphere.transform.position = orbitalcentertolookat;
                    _sphere.transform.localScale = Vector3.one * 2.0f * cylinderRadius * d;
                }
            }

            // In relative mode, or with no end selected, pointvisible stays false and every helper
            // is hidden.
            _beam.SetActive(pointvisible);
            _arrowHeadPart1.SetActive(pointvisible);
            _arrowHeadPart2.SetActive(pointvisible);
            _sphere.SetActive(pointvisible && _dragWhichPoint == 0);
        }
        #endregion
    }
}
