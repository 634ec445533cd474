/*
 * Marks the root of a user's UI and answers, for any transform beneath it, which user owns it,
 * whether it is XR or desktop, and which camera, tool manager and pointer belong to it. Awake
 * removes roots with no owning User and desktop roots of remote users. Start wires local desktop
 * canvases to the desktop or cave camera, picks the pointer, and makes remote roots
 * non-interactive. Each static helper first resolves the nearest UserUIRoot above the transform
 * and returns false or null when there is none.
 */
using Mirror;
using System;
using UIFromCode;
using UnityEngine;
using WelmeTor.BIM;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using static WelmeTor.UnityApp.HubGlobal;

namespace WelmeTor.UnityApp.UI
{
    public class UserUIRoot : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake from the nearest User above this object.
        /// </summary>
        public User Owner;

        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private PointerManager _reactionPointer;
        void Awake()
        {
            Owner = GetComponentInParent<User>();
            if (Owner == null)
            {
                Debug.LogWarning("[VRC UI Root] This user UI root not owned by any user");
                UnityEngine.Object.Destroy(this.gameObject);
                return;
            }
            // Remote XR roots survive this check and are only made non-interactive in Start.
            if (!IsXR(this.transform) && !IsMine(this.transform))
            {
                Debug.LogWarning("[VRC UI Root] On remote desktop user");
                UnityEngine.Object.Destroy(this.gameObject);
                return;
            }

            _canvasGroup = GetComponent<CanvasGroup>();
        }

        void Start()
        {
            if (!IsXR(this.transform) && IsMine(this.transform))
            {
                XRUIManager.AddXRtoCanvas(this.GetComponentsInChildren<Canvas>(true));
                XRUIManager.AssignDesktopCameraForCanvas(DesktopUser.Instance.Cam);
                if (GlobalData.Settings.caveSettings.IsActive)
                {
                    if (this.GetComponentInChildren<Canvas>() != null)
                    {
                        // In a cave, the canvas uses the right UI camera when only ScreenLeft is
                        // set, and the left one in every other case.
                        GetComponentInChildren<Canvas>().worldCamera = GlobalData.Settings.caveSettings.ScreenLeft && !GlobalData.Settings.caveSettings.ScreenRight ? CaveCameraController.CaveCams.rightUICam : CaveCameraController.CaveCams.leftUICam;
                    }

                    if (GetComponentInChildren<XRGraphicRaycaster>())
                    {
                        // In cave mode, the XR raycaster's object blocking is turned off.
                        GetComponentInChildren<XRGraphicRaycaster>().blockingObjects = XRGraphicRaycaster.BlockingObjects.None;
                    }
                }              
            }


            if (IsXR(transform))
            {
                _reactionPointer = GetComponentInParent<User>().XRToolManager.Pointer;
            }
            else
            {
                _reactionPointer = GetComponentInParent<User>().KBToolManager.Pointer;
            }

            if (!IsMine(this.transform))
            {
                _canvasGroup.interactable = false;
                _canvasGroup.blocksRaycasts = false;
            }
        }

        /// <summary>
        /// XR means the root sits under an XRUserRigController. A DesktopUser parent, cave mode or
        /// an undecided case all give false, as does a transform with no root.
        /// </summary>
        public static bool IsXR(Transform t)
        {
            if (!t.GetComponentInParent<UserUIRoot>())
            {
                Debug.Log("[VRC UI Root] This is not under any ui root");
                return false;
            }

            var _self = t.GetComponentInParent<UserUIRoot>();
            if (_self.GetComponentInParent<XRUserRigController>() != null)
            {
                return true;
            }

            if (_self.GetComponentInParent<DesktopUser>() != null)
            {
                return false;
            }

            if (GlobalData.Settings.caveSettings.IsActive)
            {
                return false;
            }

            Debug.Log("[VRC UI Root] Unable to decide whether this is xr or desktop");
            return false;
        }

        public static bool IsMine(Transform t)
        {
            if (!t.GetComponentInParent<UserUIRoot>())
            {
                Debug.Log("[VRC UI Root] This is not under any ui root");
                return false;
            }

            var _self = t.GetComponentInParent<UserUIRoot>();
            if (_self.Owner == null)
            {
                Debug.Log("[VRC UI Root] This is not owned by any user");
                return false;
            }
            // The answer comes from the owning User's IsMine.
            return _self.Owner.IsMine();
        }

        public static Camera GetCamera(Transform t)
        {
            if (!t.GetComponentInParent<UserUIRoot>())
            {
                Debug.Log("[VRC UI Root] This is not under any ui root");
                return null;
            }

            var _self = t.GetComponentInParent<UserUIRoot>();
            if (_self.Owner == null)
            {
                Debug.Log("[VRC UI Root] This is not owned by any user");
                return null;
            }

            if (!IsXR(t))
            {
                // On desktop this returns CAVECam in cave mode and KBCam in any other mode; XR
                // returns XRCam.
                return (!GlobalData.Settings.caveSettings.IsActive) ? _self.Owner.KBCam : _self.Owner.CAVECam;
            }
            else
            {
                return _self.Owner.XRCam;
            }
        }

        public static UserToolManager GetToolManager(Transform t)
        {
            if (!t.GetComponentInParent<UserUIRoot>())
            {
                Debug.Log("[VRC UI Root] This is not under any ui root");
                return null;
            }

            var _self = t.GetComponentInParent<UserUIRoot>();
            if (_self.Owner == null)
            {
                Debug.Log("[VRC UI Root] This is not owned by any user");
                return null;
            }

            if (!IsXR(t))
            {
                return _self.Owner.KBToolManager;
            }
            else
            {
                return _self.Owner.XRToolManager;
            }
        }

        /// <summary>
        /// Expects t under an owned root, since GetToolManager returns null otherwise.
        /// </summary>
        public static PointerManager GetPointer(Transform t)
        {
            return GetToolManager(t).Pointer;
        }

        /// <summary>
        /// Converts the current pointer position to a point in target's local space. Desktop uses
        /// the mouse; in cave mode the mouse point is calibrated and seen through the front cave
        /// camera, and in any other mode the camera is null, as RectTransformUtility takes for
        /// overlay canvases. XR projects the pointer's precise UI world point with XRCam, but only
        /// when the current EventSystem has an XRStandaloneInputModule.
        /// </summary>
        public static bool ScreentToLocalPointInRect(RectTransform target, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            bool vrRightClick = false;
            var xr = IsXR(target);
            Vector2 mousePoint = xr ? Vector2.zero : new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            if (!xr && GlobalData.Settings.caveSettings.IsActive)
            {
                mousePoint = CaveCameraController.CaveCams.GetCalibratedMousePoint(Input.mousePosition);
            }

            if (xr && EventSystem.current.GetComponent<XRStandaloneInputModule>())
            {
                vrRightClick = true;
                mousePoint = User.LocalInstance.XRCam.WorldToScreenPoint(GetPointer(target).XRPreciseUIWorldPointAsPerFrame);
            }


            // XR without that input module returns false, with localPoint left at zero.
            if (xr && !vrRightClick)
            {
                return false;
            }

            var cam = xr ? User.LocalInstance.XRCam : null;
            if (!xr && GlobalData.Settings.caveSettings.IsActive)
            {
                cam = CaveCameraController.CaveCams.GetCamera(CaveScreenType.Front);
            }

            // XR also needs the local user's KBCam object to be active; otherwise this returns
            // false.
            if (xr && !User.LocalInstance.KBCam.gameObject.activeSelf)
            {
                return false;
            }
            return RectTransformUtility.ScreenPointToLocalPointInRectangle(target, mousePoint, cam, out localPoint);
        }
    }
}
