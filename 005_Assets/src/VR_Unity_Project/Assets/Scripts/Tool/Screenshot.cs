/*
 * A user tool that captures a screenshot of the user's camera view. When it is enabled on the
 * owning client, it picks the camera, clears the busy flag and shows an overlay frame; in XR the
 * frame follows the camera every frame. A press from a non-touch source or a release from a touch
 * source calls TakeScreenShot. That method copies the camera settings and pose onto
 * ScreenshotTaker's rendering camera and passes success, cancel and fail callbacks to TakePhoto.
 */
using UnityEngine;
using UnityEngine.UI;
using WelmeTor.UnityApp.Cave;
using WelmeTor.UnityApp.UI;
using Application = UnityEngine.Application;

namespace WelmeTor.UnityApp
{
    public class Screenshot : UserTool
    {
        [SerializeField] private GameObject _cameraOverlayFrame;
        [SerializeField] private Camera _refCamera;

        /// <summary>
        /// Set while a capture is in progress, so further presses are ignored. The success and
        /// cancel callbacks clear it.
        /// </summary>
        private bool _screenShotLock = false;
        
        protected override void OnEnable()
        {
            base.OnEnable();

            if (!IsMine())
            {
                return;
            }
            
            var _ = _isXR ? TagInputController.VRVersionHub : TagInputController.KBVersionHub;
            
            _refCamera = GetCamera();
            _screenShotLock = false;
            
            // In a CAVE setup with no frame assigned, the CAVE adapter's screenshot UI is used as
            // the frame.
            if (_cameraOverlayFrame == null && GlobalData.Settings.caveSettings.IsActive)
            {
                _cameraOverlayFrame = VRCDefaultCaveAdapter.Instance.caveScreenShotUI;
            }

            
            _cameraOverlayFrame.SetActive(true);
            
            // Called once directly so the frame is placed straight away rather than on the next
            // frame.
            Update();
        }

        private void OnDisable()
        {
            var _ = _isXR ? TagInputController.VRVersionHub : TagInputController.KBVersionHub;
            _cameraOverlayFrame.SetActive(false);
        }

        protected void Update()
        {
            if (_isXR == false)
            {
                return;
            }
            if (!IsMine())
            {
                return;
            }
            // The frame sits 0.4 units in front of the camera and shares its rotation. A camera at
            // the origin facing +Z puts it at (0, 0, 0.4).
            _cameraOverlayFrame.transform.position = _refCamera.transform.position + _refCamera.transform.forward * 0.4f;
            _cameraOverlayFrame.transform.rotation = _refCamera.transform.rotation;
        }

        public override void ButtonReleased(bool fromTouch, bool cancel)
        {
            base.ButtonReleased(fromTouch, cancel);
            // Touch input captures on release and other input captures on press (see
            // ButtonPressed), so one press-and-release cycle captures only once.
            if (!fromTouch)
            {
                return;
            }
            
            TakeScreenShot();
        }
        public override void ButtonPressed(bool fromTouch)
        {
            base.ButtonPressed(fromTouch);
            
            if (fromTouch)
            {
                return;
            }
            
            TakeScreenShot();
        }
        
        
        private void TakeScreenShot()
        {
            if (!IsMine())
            {
                return;
            }
            
            if (_screenShotLock == true)
            {
                return;
            }
            // The overlay is hidden so it does not appear in the image. The cancel callback shows
            // it again.
            _cameraOverlayFrame.SetActive(false);
            var ssTaker = ScreenshotTaker.Instance;
            var pos = Vector3.zero;
            var rot = Quaternion.identity;
            ssTaker.RenderringCamera.fieldOfView = _refCamera.fieldOfView;
            ssTaker.RenderringCamera.cullingMask = _refCamera.cullingMask;
            ssTaker.RenderringCamera.nearClipPlane = _refCamera.nearClipPlane;
            ssTaker.RenderringCamera.farClipPlane = _refCamera.farClipPlane;
            pos = _refCamera.transform.position;
            rot = _refCamera.transform.rotation;
            
            _screenShotLock = true;
            ssTaker.TakePhoto(pos, rot, (uri, ssTexture) =>
            {
                Debug.Log("[VRC Screenshot] Upload successful");
                // On success, the uri, the captured pose and the texture are used to create a
                // comment. The tool then returns to its default state and opens the Docs page.
                IssueGenerator.Instance.GenerateCommentUGC(_isXR, uri, pos, rot,
                    ssTaker, GetCamera(), ssTexture);
                _screenShotLock = false;
                ReturnToDefault();
                UINamedPageBase.SetNamedPage(_isXR, "Docs", true);
            }, true, _isXR, () =>
            {
                Debug.Log("[VRC Screenshot] Annotation canceled");
                _screenShotLock = false;
                _cameraOverlayFrame.SetActive(true);
            }, () =>
            {
                if (_isXR == false)
                {
                    DialogueController.KBInstance.CallDialogue("Screenshot Creation has failed.");
                }
                else
                {
                    DialogueController.LocalVRInstance.CallDialogue("Screenshot Creation has failed.");
                }
                ReturnToDefault();
            });
        }
        
        
        
    }
}
