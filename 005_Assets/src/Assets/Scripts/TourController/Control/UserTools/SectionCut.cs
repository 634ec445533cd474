/*
 * Implements a pointer tool that places and drags a section cut, either a single plane or a box,
 * through shared "Session" values held by ReactiveStruct. Each frame, InnerUpdate raycasts the
 * pointer against the existing cut planes, or against scene geometry when no cut is enabled. It
 * remembers a target point, normal and face category, and draws a plane gizmo and an arrow gizmo
 * there. ButtonPressed may seed a new cut at that target, snapshots the box's center and size, and
 * builds a drag plane. While the button is held, InnerUpdate projects the pointer onto the arrow
 * axis and UpdateSectionCut rewrites the box from the snapshot; ButtonReleased ends the drag.
 */
using Mirror;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;
using static WelmeTorRenderControl;

namespace WelmeTor.UnityApp
{
    public class SectionCut : UserTool
    {
        /// <summary>
        /// Session value names for the box's on/off switch, its first plane and the six face flags;
        /// SectionBoxFirstPlane and SectionBoxFront are among the keys ButtonPressed writes.
        /// </summary>
        public static List<string> SectionBoxTogglePlanesParams = new List<string>{ "SectionBoxEnabled" ,"SectionBoxFirstPlane","SectionBoxFront" , "SectionBoxBack" , "SectionBoxLeft" , "SectionBoxRight", "SectionBoxTop" , "SectionBoxBottom" };


        /// <summary>
        /// Gizmos are created empty here; OnEnable allocates their resources and OnDisable releases
        /// them.
        /// </summary>
        RenderTools.ArrowGizmo _arrow = new RenderTools.ArrowGizmo();
        RenderTools.PlaneGizmo _plane = new RenderTools.PlaneGizmo();
        /// <summary>
        /// Frame number of the last InnerUpdate pass, so the pointer is processed at most once per
        /// frame unless forced.
        /// </summary>
        int _lastUpdatedFrame = -1;

        /// <summary>
        /// Drag plane and arrow position captured at press; every drag frame measures displacement
        /// from these, not from the previous frame.
        /// </summary>
        Plane _pressedPlane;
        Vector3 _pressedPos;

        /// <summary>
        /// Box center (scene-local) and width/height/depth read at press, used as the fixed base
        /// that each drag frame offsets.
        /// </summary>
        Vector3 _pressedSectionCutCenter;
        Vector3 _pressedSectionCutScale;

        float _maxPlaneDist;

        /// <summary>
        /// True from a press on a valid target until release; while set, hovering and UI checks no
        /// longer hide the gizmos.
        /// </summary>
        bool _isMovingSectionCut;
        /// <summary>
        /// Which face of the box the current target belongs to; it selects the axis
        /// UpdateSectionCut moves and resizes.
        /// </summary>
        SectionBoxPlane _destPlaneCategory;

        /// <summary>
        /// Target normal and hit point; _arrowDir equal to Vector3.zero is the "no valid target"
        /// marker that makes ButtonPressed do nothing.
        /// </summary>
        Vector3 _arrowDir;
        Vector3 _arrowPos;

        /// <summary>
        /// Handle returned by StartRealTimeShadowSection at press; disposing it ends that shadow
        /// session.
        /// </summary>
        IDisposable _realtimeShadow;

        protected override void OnEnable()
        {
            base.OnEnable();
            _arrow.InitResources();
            _plane.InitResources();          

            // Limits Raycast in InnerUpdate to the "Inspection" layer, which is what the tool hits
            // when no cut is enabled yet.
            SetRaycastLayers(new List<string> { "Inspection" });
        }

        protected void OnDisable()
        {
            if (_realtimeShadow != null)
                _realtimeShadow.Dispose();
            {
                _arrow.Cleanup();
                _plane.Cleanup();
            }
        }

        /// <summary>
        /// Ends the drag and the realtime shadow section; the box values already written stay as
        /// they are.
        /// </summary>
        public override void ButtonReleased(bool fromtTouch, bool cancel)
        {
            if (_realtimeShadow != null)
                _realtimeShadow.Dispose();
            _isMovingSectionCut = false;
        }

        public override void ButtonPressed(bool fromtTouch)
        {

            // Presses over UI or while locked neither create nor drag a cut.
            if (OnUIOrLocked())
                return;

            // Refreshes the target for this frame; with force false it is skipped if Update
            // already ran this frame.
            InnerUpdate(false);

            bool isSectionCutEnabled = WelmeTorRenderControl.GetGlobalInstance().IsSectionCutEnabled();

            Ray ray = _pointerManager.GetRay(false);
            // A new cut is seeded only when none is enabled or just one plane exists; with several
            // planes (a box) the press only drags the hovered face.
            if (_arrowDir != Vector3.zero && (!isSectionCutEnabled || RaycastWrapper.SectionCutPlanes.Count == 1))
            { 
            ReactiveStruct.ResetGlobalValue("Session", "SectionBoxWidth");
            ReactiveStruct.ResetGlobalValue("Session", "SectionBoxHeight");
                ReactiveStruct.ResetGlobalValue("Session", "SectionBoxDepth");
               
                // Depth is read after the reset, so the new box starts from the default depth.
                float sectionBoxDepth = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxDepth");

                    // The clicked point becomes the Front face; the center is pushed back by half
                    // the depth. Example: depth 2 puts the center 1 unit behind the hit, opposite
                    // the normal.
                    Vector3 center = BIMManager.Instance.GetSceneTransform().InverseTransformPoint(_arrowPos);
                    _destPlaneCategory = SectionBoxPlane.Front;
                    center -= _arrowDir * sectionBoxDepth * 0.5f;
              
                    ReactiveStruct.SetGlobalValue("Session", "SectionBoxFront", true);
               
                // The box orientation is the look rotation of the hit normal, stored as Euler
                // angles that UpdateSectionCut rebuilds with Quaternion.Euler.
                Quaternion t = Quaternion.LookRotation(_arrowDir, Vector3.up);
                Vector3 localEuler = t.eulerAngles;
                float nx = (localEuler.x % 360.0f);
                float ny = (localEuler.y % 360.0f);
                float nz = (localEuler.z % 360.0f);
               
                    ReactiveStruct.SetGlobalValue("Session", "SectionBoxRotation", ny);
               ReactiveStruct.SetGlobalValue("Session", "SectionBoxRotationX", nx);
               ReactiveStruct.SetGlobalValue("Session", "SectionBoxRotationZ", nz);
                // The face enum is stored as a float session value.
                ReactiveStruct.SetGlobalValue("Session", "SectionBoxFirstPlane", (float)(int)_destPlaneCategory);
                    ReactiveStruct.SetGlobalValue("Session", "SectionBoxPos", RenderTools.Vector3ToString(center));
                
            }

            // Any valid target starts a drag, whether it is a just-created cut or an existing
            // face.
            if (_arrowDir != Vector3.zero)
            {
                _realtimeShadow = WelmeTorRenderControl.GetGlobalInstance().StartRealTimeShadowSection("sectioncut");

   
                _isMovingSectionCut = true;

                // The snapshot must be taken after the seeding above so the drag starts from the
                // new box.
                storeSectionBoxValues();

                _pressedPos = _arrowPos;
                // Saves the hit point and a drag plane through it for the per-frame projection.
                _pressedPlane = createPerpPlane(_arrowPos, _arrowDir, ray.direction);
            }
        }

        /// <summary>
        /// Builds a plane that contains the arrow axis and turns toward the viewer: the double
        /// cross product gives the component of viewDir perpendicular to norm. Pointer rays then
        /// hit it at a usable angle, and the hit can be projected onto the axis.
        /// </summary>
        Plane createPerpPlane(Vector3 pos, Vector3 norm, Vector3 viewDir)
        {            
            Vector3 up = Vector3.Cross(viewDir, norm);
            up = Vector3.Cross(up.normalized, norm);
            return new Plane(up.normalized, pos);
        }

        /// <summary>
        /// Rewrites box center and, when the box is enabled, its size from the press-time snapshot
        /// plus displacement (world units along the arrow, positive along _arrowDir). The pos
        /// argument is replaced by the snapshot center below.
        /// </summary>
        void UpdateSectionCut(Vector3 pos, SectionBoxPlane destPlaneCategory, float displacement = 0f)
        {

            Vector3 sceneSectionCutPos_Local = BIMManager.Instance.GetSceneTransform().InverseTransformPoint(pos);


            Vector3 destDir = Vector3.zero;

            float sectionBoxWidth = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxWidth");
            float sectionBoxHeight = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxHeight");
            float sectionBoxDepth = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxDepth");

            // Converts world displacement into scene-local units using the x scale of the scene
            // transform.
            displacement /= BIMManager.Instance.GetSceneTransform().localScale.x;

            //Move the center of the section cut plane towards the direction
            //***Move the initial position of the section cut plane not the result of the last displacement!!!
            float sectionBoxAngle = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxRotation");
            float sectionBoxAngleX = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxRotationX");
            float sectionBoxAngleZ = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxRotationZ");
            Quaternion q = Quaternion.Euler(sectionBoxAngleX, sectionBoxAngle, sectionBoxAngleZ);
            Vector3 forwardDir = q * Vector3.forward;
            Vector3 upDir = q * Vector3.up;
            Vector3 rightDir = q * Vector3.left;

            Vector3 targetScale = _pressedSectionCutScale;

            // Restarting from the snapshot center keeps repeated drag frames from accumulating.
            sceneSectionCutPos_Local = _pressedSectionCutCenter;

            // When the box's forward axis is within 60° of straight up or down (dot above 0.5),
            // Top/Bottom resize z and Front/Back resize y. Otherwise Top/Bottom resize y and
            // Front/Back resize z; Left/Right always resize x.
            if (Vector3.Dot(forwardDir, Vector3.up) > 0.5f  ||  Vector3.Dot(forwardDir, Vector3.down) > 0.5f)
            {
               
                {
                    if (destPlaneCategory == SectionBoxPlane.Top)
                    {
                        destDir = upDir;
                        targetScale.z += displacement;
                    }
                    else if (destPlaneCategory == SectionBoxPlane.Bottom)
                    {
                        destDir = -upDir;
                        targetScale.z += displacement;
                    }
                    else if (destPlaneCategory == SectionBoxPlane.Front)
                    {
                        destDir = forwardDir;
                        targetScale.y += displacement;
                    }
                    else if (destPlaneCategory == SectionBoxPlane.Back)
                    {
                        destDir = -forwardDir;
                        targetScale.y += displacement;
                    }
                    else if (destPlaneCategory == SectionBoxPlane.Left)
                    {
                        destDir = rightDir;
                        targetScale.x += displacement;
                    }
                    else if (destPlaneCategory == SectionBoxPlane.Right)
                    {
                        destDir = -rightDir;
                        targetScale.x += displacement;
                    }

                    // For a box, the center moves half the displacement so the opposite face stays
                    // put. Example: depth 2 and Front dragged by 1 gives depth 3 and a center
                    // shift of 0.5, so the back face stays 1 unit behind the old center.
                    if (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxEnabled"))
                    {
                        sceneSectionCutPos_Local += 0.5f * displacement * destDir;
                        ReactiveStruct.SetGlobalValue("Session", "SectionBoxWidth", Mathf.Abs(targetScale.x));
                        ReactiveStruct.SetGlobalValue("Session", "SectionBoxHeight", Mathf.Abs(targetScale.y));
                        ReactiveStruct.SetGlobalValue("Session", "SectionBoxDepth", Mathf.Abs(targetScale.z));
                    }
                    else
                    {
                        // Without a box, the single plane itself moves the full displacement.
                        sceneSectionCutPos_Local += displacement * destDir;
                    }
                }
            }
            else
            {
                {
                    if (destPlaneCategory == SectionBoxPlane.Top)
                    {
                        destDir = upDir;
                        targetScale.y += displacement;
                    }
                    else if (destPlaneCategory == SectionBoxPlane.Bottom)
                    {
                        destDir = -upDir;
                        targetScale.y += displacement;
                    }
                    else if (destPlaneCategory == SectionBoxPlane.Front)
                    {
                        destDir = forwardDir;
                        targetScale.z += displacement;
                    }
                    else if (destPlaneCategory == SectionBoxPlane.Back)
                    {
                        destDir = -forwardDir;
                        targetScale.z += displacement;
                    }
                    else if (destPlaneCategory == SectionBoxPlane.Left)
                    {
                        destDir = rightDir;
                        targetScale.x += displacement;
                    }
                    else if (destPlaneCategory == SectionBoxPlane.Right)
                    {
                        destDir = -rightDir;
                        targetScale.x += displacement;
                    }

                        if (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxEnabled"))
                    {
                        sceneSectionCutPos_Local += 0.5f * displacement * destDir;
                        ReactiveStruct.SetGlobalValue("Session", "SectionBoxWidth", Mathf.Abs(targetScale.x));
                        ReactiveStruct.SetGlobalValue("Session", "SectionBoxHeight", Mathf.Abs(targetScale.y));
                        ReactiveStruct.SetGlobalValue("Session", "SectionBoxDepth", Mathf.Abs(targetScale.z));
                    }
                    else
                    {
                        sceneSectionCutPos_Local += displacement * destDir;
                    }
                }
            }

            // The center is written back as a string, the same format storeSectionBoxValues
            // parses.
            ReactiveStruct.SetGlobalValue("Session", "SectionBoxPos", RenderTools.Vector3ToString(sceneSectionCutPos_Local));
   

        }

        /// <summary>
        /// Called at press; the stored values are the base for every UpdateSectionCut call until
        /// release.
        /// </summary>
        void storeSectionBoxValues()
        {
            _pressedSectionCutCenter = RenderTools.StringToVector3(ReactiveStruct.GetGlobalValue<string>("Session", "SectionBoxPos"));
            _pressedSectionCutScale = new Vector3(ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxWidth"), ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxHeight"), ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxDepth"));

        }
        void Update()
        {
            // Only the instance where IsMine is true tracks the pointer and draws gizmos.
            if (!IsMine())
                return;
            InnerUpdate();
        }

        

        /// <summary>
        /// Finds the target under the pointer or advances an active drag, then shows or hides the
        /// gizmos. force bypasses the once-per-frame guard.
        /// </summary>
        private void InnerUpdate(bool force = false)
        {
            if (!_isMovingSectionCut && !_isMovingSectionCut)
            {
                if (OnUIOrLocked())
                {
                    _plane.Disable();
                    _arrow.Disable();
                    _arrowDir = Vector3.zero;
                    return;
                }
            }
            // Guards against running twice in one frame when ButtonPressed and Update both call
            // this.
            if (!force && _lastUpdatedFrame == Time.frameCount)
                return;

            _lastUpdatedFrame = Time.frameCount;

            Ray ray = _pointerManager.GetRay(false);

            WelmeTorRenderControl renderControl = WelmeTorRenderControl.GetGlobalInstance();

            bool isSectionCutEnabled = WelmeTorRenderControl.GetGlobalInstance().IsSectionCutEnabled();

            float displacement;
            bool hitValid = false;

            if (_isMovingSectionCut)
            {
                if (_pressedPlane.Raycast(ray, out displacement))
                {

                    // Projects the drag-plane hit onto the arrow axis. Example: press at origin,
                    // arrow (0,1,0), hit at (0.3,1.2,0) gives displacement 1.2 and arrow position
                    // (0,1.2,0).
                    displacement = Vector3.Dot(ray.origin + ray.direction * displacement - _pressedPos, _arrowDir);
                    _arrowPos = _pressedPos + displacement * _arrowDir;
                    UpdateSectionCut(_arrowPos, _destPlaneCategory, displacement);
                    hitValid = true;
                }
            }
            else
            {
                if (isSectionCutEnabled)
                {
                    // 99999 serves as a "no hit yet" sentinel for the nearest-hit search.
                    float minDist = 99999;

                    for (int i = 0; i < RaycastWrapper.SectionCutPlanes.Count; i++)
                    {
                        Plane plane = RaycastWrapper.SectionCutPlanes[i];

                        if (plane.Raycast(ray, out displacement))
                        {
                            // A plane whose normal points back toward the ray (angle over 90°)
                            // counts as facing the viewer. A facing plane replaces a non-facing
                            // pick; among facing planes the farther hit wins; among non-facing
                            // planes the nearer wins. _arrowDir here is the current pick within
                            // this loop.
                            if (minDist == 99999 ||
                                Vector3.Angle(ray.direction, plane.normal) > 90f && Vector3.Angle(ray.direction, _arrowDir) < 90f ||//prev hit was forward, curr hit is backward
                                Vector3.Angle(ray.direction, plane.normal) > 90f && Vector3.Angle(ray.direction, _arrowDir) > 90f && displacement > minDist ||//prev hit was backward, curr hit is forward and closer
                                Vector3.Angle(ray.direction, plane.normal) < 90f && Vector3.Angle(ray.direction, _arrowDir) < 90f && displacement < minDist)
                            {
                                minDist = displacement;
                                hitValid = true;


                                _arrowDir = plane.normal;

                                _arrowPos = ray.origin + ray.direction * displacement;

                                // Categories are read at the same index as SectionCutPlanes, so
                                // both lists must stay in the same order.
                                _destPlaneCategory = WelmeTorRenderControl.GetGlobalInstance().SectionBoxPlaneCategories[i];
                                
                            }

                        }
                    }

                    // A second pass lets any plane facing away from the viewer win if its hit is
                    // nearer than the chosen one.
                    if (hitValid)
                    {
                        for (int i = 0; i < RaycastWrapper.SectionCutPlanes.Count; i++)
                        {
                            Plane plane = RaycastWrapper.SectionCutPlanes[i];

                            if (Vector3.Angle(ray.direction, plane.normal) < 90f)
                            {
                                if (plane.Raycast(ray, out displacement))
                                {
                                    if (displacement < minDist)
                                    {
                                        minDist = displacement;
                                        _arrowDir = plane.normal;

                                        _arrowPos = ray.origin + ray.direction * displacement;

                                        _destPlaneCategory = WelmeTorRenderControl.GetGlobalInstance().SectionBoxPlaneCategories[i];
                                    }
                                }
                            }
                        }
                    }

                }
                else
                {
                    // With no cut enabled, the tool targets scene geometry on the raycast layers
                    // set in OnEnable.
                    hitValid = Raycast(out var hitData);
                    if (hitValid)
                    {
                        _arrowDir = hitData.normal;
                        _arrowPos = hitData.point;
                    }
                }

                if (hitValid)
                {

                    // When no cut exists yet, hit normals within 45° of vertical snap to exactly
                    // up or down, so clicking floors or ceilings gives a horizontal cut.
                    if(!isSectionCutEnabled  &&   (Vector3.Angle(_arrowDir, Vector3.up) < 45f))
                        _arrowDir = Vector3.up;
                    else if (!isSectionCutEnabled && (Vector3.Angle(_arrowDir, Vector3.down) < 45f))
                        _arrowDir = Vector3.down;
                    else
                        _arrowDir = new Vector3(_arrowDir.x, _arrowDir.y, _arrowDir.z).normalized;

                }
            }

            if (hitValid)
            {

                if (_isMovingSectionCut || !OnUIOrLocked())
                {
                   
                    // Distance to the target is clamped to 0–6 and scaled to 0–1. Example: 3 units
                    // gives 0.5, so the plane gizmo size is 2; from 6 units on it stays 4.
                    float distToArrow = Mathf.Clamp((ray.origin - _arrowPos).magnitude,0,6) /6;                    
                    UpdatePlaneGizmo(_plane, _arrowPos, _arrowDir, 4 * distToArrow);
                    // The sign flip makes the arrow always point away from the viewer, whichever
                    // side of the plane the normal faces.
                    bool flip = Vector3.Angle(ray.direction, _arrowDir) < 90;
                    UpdateArrowGizmo(_arrow, new Ray(_arrowPos, _arrowDir * (flip ? 1f : -1f)), 0.5f, 1f, 1f, 0.008f, 0.05f);
                    return;
                }
            }

            // Reached when nothing was hit or the pointer moved onto UI while not dragging;
            // clearing _arrowDir disables the next press.
            _plane.Disable();
            _arrow.Disable();
            _arrowDir = Vector3.zero;
            return;

        }
    }
}
