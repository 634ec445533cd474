/*
 * Base class for a user's interaction tools, holding state shared by its subclasses. OnEnable
 * finds the UserToolManager in the parents and copies the user, the XR flag, the pointer and the
 * matching dialogue controller from it, so overrides must call it before they use those fields.
 * The other members are helpers: press and release hooks, camera choice, a check for input being
 * over UI or blocked, raycasts filtered by a configurable layer mask, gizmo updates scaled by
 * distance, and a rough estimate of the distance to the surroundings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelmeTor.UnityApp
{
    public class UserTool : MonoBehaviour
    {
        [SerializeField]
        protected UserToolType _toolType;
        /// <summary>
        /// Returned by GetEffectiveLayer; the Raycast helpers use RaycastLayerMask instead.
        /// </summary>
        [SerializeField]
        protected LayerMask _effectiveLayer;

        protected UserToolManager _toolManager;
        protected bool _isXR;
        protected PointerManager _pointerManager;
        protected bool _fromTouch;
        protected User _user;

        /// <summary>
        /// Defaults to all layers until SetRaycastLayers or SetRaycastIgnoreList overwrites it.
        /// </summary>
        protected LayerMask RaycastLayerMask = ~0;
        protected DialogueController dialogueController;

        protected virtual void OnEnable()
        {
            _toolManager = GetComponentInParent<UserToolManager>();
            _user = _toolManager.GetUser();
            _isXR = _toolManager.IsXR;
            if (_isXR)
            {
                dialogueController = DialogueController.LocalVRInstance;
            }
            else
            {
                dialogueController = DialogueController.KBInstance;
            }

            _pointerManager = _toolManager.Pointer;
        }

        public bool IsMine()
        {
            return _toolManager.IsMine();
        }

        public virtual LayerMask GetEffectiveLayer()
        {
            return _effectiveLayer;
        }

        /// <summary>
        /// Records the touch flag so that ForceRelease can replay the release with it.
        /// </summary>
        public virtual void ButtonPressed(bool fromTouch = false)
        {
            _fromTouch = fromTouch;
        }

        public virtual void ButtonReleased(bool fromTouch = false, bool cancel = false)
        {
        }

        public UserToolType GetToolType()
        {
            return _toolType;
        }

        public Camera GetCamera()
        {
            if (!_isXR)
            {
                if (!GlobalData.Settings.caveSettings.IsActive)
                {
                    return _user.KBCam;
                }
                else
                {
                    return _user.CAVECam;
                }
            }
            else
            {
                return _user.XRCam;
            }
        }

        public virtual void ForceRelease()
        {
            ButtonReleased(_fromTouch, true);
        }

        public T GetToolOption<T>(string optionName)
        {
            return _toolManager.GetToolOption<T>(optionName);
        }


        /// <summary>
        /// True when the pointer is over a canvas. On desktop it is also true when the cursor is
        /// locked, the cursor sprite has not updated, the mouse is outside the game window or the
        /// window lacks focus. In XR it is also true while flying.
        /// </summary>
        public bool OnUIOrLocked()
        {
            if (_pointerManager.OnCanvas())
                return true;

            if (!_isXR && (DesktopUser.Instance.CursorLocked || !WelmeTor.UnityApp.UI.CursorSpriteManager.Instance._spriteUpdated || !DesktopUser.Instance.IsMouseOverGameWindow || !DesktopUser.Instance._isFocused))
                return true;

            return _isXR && _user.XRRig.IsFlying;
        }

        protected virtual bool ValidHit(RaycastHit hit)
        {
            return hit.collider != null;
        }

        protected virtual void ReturnToDefault()
        {
            _toolManager.ReturnToDefault();
        }

        /// <summary>
        /// Limits raycasts to the named layers. Layers 3 and 5 give 8 | 32 = 40. Unknown names are
        /// logged and skipped, and an empty list gives mask 0, which hits nothing.
        /// </summary>
        protected void SetRaycastLayers(List<string> ignoreList)
        {
            int layerMask = 0;
            foreach (var ignoreName in ignoreList)
            {
                var layerIndex = LayerMask.NameToLayer(ignoreName);
                if (layerIndex != -1)
                {
                    layerMask |= 1 << layerIndex;
                }
                else
                {
                    Debug.LogWarning("No such layer " + ignoreName);
                }
            }

            RaycastLayerMask = layerMask;
        }

        /// <summary>
        /// Inverse of SetRaycastLayers: rays hit every layer except the named ones. Ignoring layers
        /// 3 and 5 gives ~40, and an empty list gives ~0, which is all layers.
        /// </summary>
        protected void SetRaycastIgnoreList(List<string> ignoreList)
        {
            int layerMask = 0;
            foreach (var ignoreName in ignoreList)
            {
                var layerIndex = LayerMask.NameToLayer(ignoreName);
                if (layerIndex != -1)
                {
                    layerMask |= 1 << layerIndex;
                }
                else
                {
                    Debug.LogWarning("No such layer " + ignoreName);
                }
            }

            RaycastLayerMask = ~layerMask;
        }

        /// <summary>
        /// Casts up to 2000 units through RaycastLayerMask; a nonzero tolerance switches to the
        /// tolerant raycast.
        /// </summary>
        protected bool Raycast(Vector3 pos, Vector3 dir, out RaycastHit hit, float smallObjectTolerance = 0)
        {
            float dist = 2000f;
            bool ret = false;
            if (smallObjectTolerance == 0)
            {
                ret = RaycastWrapper.Raycast(pos, dir, out hit, dist, RaycastLayerMask);
            }
            else
            {
                ret = RenderTools.RaycastWithTolerance(pos, dir, out hit, dist, RaycastLayerMask, smallObjectTolerance);
            }

            return ret;
        }

        protected bool Raycast(out RaycastHit hit, float smallObjectTolerance = 0)
        {
            Ray ray = _pointerManager.GetRay();
            return Raycast(ray.origin, ray.direction, out hit, smallObjectTolerance);
        }

        protected void UpdateBoxGizmo(RenderTools.BoxGizmo box, Vector3 pos, Quaternion rot, Vector3 scale, float highlightSize = 1)
        {
            // Inside the welcome room, gizmos shrink tenfold; a highlight size of 2 becomes 0.2.
            highlightSize *= _user.InWelcomeRoom ? 0.1f : 1.0f;

            box.Update(pos, rot, scale * highlightSize, 1);
        }


        protected void UpdatePlaneGizmo(RenderTools.PlaneGizmo plane, Vector3 pos, Vector3 dir, float highlightSize = 1)
        {
            float size = highlightSize * (_user.InWelcomeRoom ? 0.1f : 1.0f);
            plane.Update(pos, dir, size);
        }

        /// <summary>
        /// The arrow ends at the ray's origin and extends back against its direction. sizeMul is
        /// multiplied by the pointer's distance, which keeps the apparent size similar. Its length
        /// is 0.15 × sizeMul × percentageLength, so at 4 units away with the defaults it is 0.6
        /// units long.
        /// </summary>
        protected void UpdateArrowGizmo(RenderTools.ArrowGizmo arrow, Ray arrowRay, float sizeMul = 1.0f, float percentageLength = 1, float highLightSizeMul = 1, float beamRadius = 0.008f, float arrowHeadLength = 0.05f)
        {
            Ray ray = _pointerManager.GetRay();
            var arrowFrom = arrowRay.origin;
            sizeMul *= (arrowFrom - ray.origin).magnitude;

            var arrowTo = arrowFrom - sizeMul * percentageLength * arrowRay.direction * 0.15f;

            var origin = arrowFrom;
            var arrowOrigin = (arrowFrom - ray.origin).normalized;
            arrow.Update(arrowTo, arrowFrom, origin, arrowOrigin, sizeMul, highLightSizeMul, beamRadius, arrowHeadLength);
        }

        /// <summary>
        /// Size scales with the pointer's distance to the end point.
        /// </summary>
        protected void UpdateArrowGizmo(RenderTools.ArrowGizmo arrow, Vector3 from, Vector3 to, float sizeMul = 1.0f, float highLightSizeMul = 1, float beamRadius = 0.008f, float arrowHeadLength = 0.05f)
        {
            Ray ray = _pointerManager.GetRay();

            sizeMul *= (to - ray.origin).magnitude;

            var origin = to;
            var arrowOrigin = (to - ray.origin).normalized;
            arrow.Update(from, to, origin, arrowOrigin, sizeMul, highLightSizeMul, beamRadius, arrowHeadLength);
        }

        /// <summary>
        /// Casts 24 rays from the pointer origin, eight directions 45 degrees apart on each of
        /// three tilts, through the current mask. It averages the hit points and returns the
        /// distance from the origin to that average.
        /// </summary>
        protected float EstimateApproxDistance()
        {
            Ray ray = _pointerManager.GetRay();
            RaycastHit hit;
            float numHits = 0;
            Vector3 avg = Vector3.zero;
            for (float vStep = -1; vStep <= 1; vStep += 1)
            {
                for (float hStep = 0; hStep < 8; hStep += 1)
                {
                    float theta = hStep / 8 * Mathf.PI * 2;
                    // vStep × 0.5 tilts the direction about 27 degrees below or above horizontal
                    // before normalising.
                    var vec = new Vector3(Mathf.Cos(theta), vStep * 0.5f, Mathf.Sin(theta)).normalized;
                    if (Raycast(ray.origin, vec, out hit))
                    {
                        avg += hit.point;
                        numHits += 1;
                    }
                }
            }
            avg /= numHits;

            return (ray.origin - avg).magnitude;
        }
    }

}
