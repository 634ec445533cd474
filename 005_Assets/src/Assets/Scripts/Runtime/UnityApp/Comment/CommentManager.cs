/*
 * Lets the local user pick a point in the scene and turn it into a comment. While placing, a
 * preview pin follows the pointer raycast. A valid press or release selects the BIM element under
 * the hit, takes a screenshot from the current camera and hands the result to IssueGenerator.
 * Every Unity callback here first returns unless IsMine, so only the owner's instance acts. State
 * passes through _placing, _tempHit (the hit chosen at input) and savedHit (where the pending
 * comment sits). A cancelled screenshot puts the tool back into placing, while success or failure
 * calls ReturnToDefault.
 */
using System;
using UnityEngine;
using WelmeTor.UnityApp.UI.Scenes.Viewer;
using WelmeTor.UnityApp.UI;

namespace WelmeTor.UnityApp
{

    public class CommentManager : UserTool
    {
        /// <summary>
        /// The first owned instance enabled in each mode registers itself here; OnDisable does not
        /// clear these references.
        /// </summary>
        public static CommentManager KBVersion;
        public static CommentManager VRVersion;
        public GameObject commentPreviewPrefab;
        public Transform CommentPreviewParent;

        /// <summary>
        /// True while the preview pin tracks the pointer and input may create a comment; it is set
        /// false once a location is committed.
        /// </summary>
        private bool _placing;
        private RaycastHit _tempHit;
        private static readonly string PREVIEW_PLACE_HOLDER = "Select Comment Location";
        private string _cursorState;
        private Vector3 _cursorPos;
        /// <summary>
        /// XR only: set on a press over a valid hit so that creation happens on the following
        /// release.
        /// </summary>
        private bool _waitingForRelease;
        private UI.TagInputController taginput;

        /// <summary>
        /// Hit of the comment being created; Update keeps the pin there while _placing is false.
        /// </summary>
        RaycastHit savedHit;

        /// <summary>
        /// BIM element id selected for the pending screenshot; every TakePhoto callback resets it
        /// to -1.
        /// </summary>
        int selection;

        protected override void OnEnable()
        {
            base.OnEnable();

            if (!IsMine())
                return;

            if (_isXR)
            {
                if (VRVersion == null)
                    VRVersion = this;
            }
            else
            {
                if (KBVersion == null)
                    KBVersion = this;
            }

            // This hub's currentID chooses the preview pin colour.
            taginput = _isXR ? TagInputController.VRVersionHub : TagInputController.KBVersionHub;

            // Both branches start placing. They differ only in whether the preview pin is shown
            // now or, when the keyboard document editor exists, the dropdown stack is cleared
            // instead.
            if (_isXR || UIHubDocumentEditor.KBVersion == null)
            {
                UIIssuePin.ShowPreviewPin(!_isXR);
                _placing = true;
                // Calling Update directly puts the pin at the pointer on this frame instead of the
                // next.
                Update();
            }
            else
            {
                if (_isXR)
                {
                    VRUIDropdownManager.ClearAllStackVRDropDownInfo();
                }
                else
                {
                    VRUIDropdownManager.ClearAllStackKBDropDownInfo();
                }
                _placing = true;
                Update();
            }
            UIIssuePin.SetPreviewColor(HubColorManager.GetColorType(taginput.currentID), !_isXR);// saves color when we create a new one and want it to be based off the new color.
        }

        void Update()
        {
            if (!IsMine())
                return;

            // The pin follows the pointer only when the raycast hits, the pointer is not on UI or
            // locked, and the keyboard document editor is not in the desktop focus list.
            if (_pointerManager.GetRaycastHit(out RaycastHit hit) && !OnUIOrLocked() && !(UIHubDocumentEditor.KBVersion != null && DesktopUser.Instance.CurrentFocuses.Contains(UIHubDocumentEditor.KBVersion.GetComponent<RectTransform>())))
            {
                if (_placing)
                    RefreshTagPreview(hit);   // not on UI, first try on place
            }
            else
            {
                if (!_isXR)
                {
                    // This condition reduces to: the document editor is not focused and the
                    // pointer is on UI or locked. In that case the desktop pin is hidden and the
                    // frame ends.
                    if (!((UIHubDocumentEditor.KBVersion != null && DesktopUser.Instance.CurrentFocuses.Contains(UIHubDocumentEditor.KBVersion.GetComponent<RectTransform>())) ||
                        !OnUIOrLocked()))
                    {
                        UIIssuePin.HidePreviewPin(!_isXR);
                        _cursorState = "Nohit";
                        return;
                    }
                }

                // After a location is committed, the pin is held at savedHit so it stays on the
                // comment being written while the pointer is elsewhere.
                if (!_placing)
                {
                    RefreshTagPreview(savedHit);
                    UIIssuePin.SetPreviewColor(HubColorManager.GetColorType(taginput.currentID), !_isXR);
                }

                _cursorState = hit.collider == null ? "Nohit" : "OnUI";

                // In XR the pin is hidden over UI until the annotation canvas is marked as out.
                if (_isXR && OnUIOrLocked() && !User.LocalInstance.XRRig._annotatingCanvasOut)
                {
                    UIIssuePin.HidePreviewPin(!_isXR);
                    _cursorState = "OnUI";
                }
            }
        }

        void LateUpdate()
        {
            if (!IsMine())
                return;
        }

        void OnDisable()
        {
            if (!IsMine())
                return;

            // A value of -1 means no element is being held for a capture.
            if (selection != -1)
                BIMManager.Instance.DeselectElement(-1);

            if (!_isXR)
            {
                if (UIHubDocumentEditor.KBVersion != null)
                {
                    VRUIDropdownManager.ClearTopKBDropDownInfo();
                    UIHubDocumentEditor.KBVersion.ClosePanel();
                }
            }

            UIIssuePin.HidePreviewPin(!_isXR);

            // Disabling while still placing closes the desktop editor through CancelCreation; a
            // committed capture is left to its callbacks.
            if (_placing)
            {
                CancelCreation();
            }

            _placing = false;
            PointerCursor.DisableCursor(_isXR, _pointerManager);
        }

        public override void ButtonReleased(bool fromTouch, bool cancel)
        {
            base.ButtonReleased(fromTouch, cancel);

            if (!IsMine())
                return;



            if (_isXR)
            {
                // ButtonPressed already checked the hit and set _waitingForRelease, so creation
                // uses the _tempHit from the press, not the release position.
                if (_waitingForRelease)
                {
                    _waitingForRelease = false;
                    CompleteCreation();
                    User.LocalInstance.XRRig._annotatingCanvasOut = true;
                }
            }
            else
            {
                // On desktop a touch commits on release, while a mouse commits on press because
                // ButtonPressed returns when touches exist. This way a click is handled once, not
                // on both press and release.
                if (Input.touches.Length == 0)
                    return;

                if (!_placing)
                    return;

                _pointerManager.GetRaycastHit(out _tempHit);
                if (_tempHit.collider == null)
                {
                    dialogueController.CallDialogue("Invalid location", 1);
                    return;
                }

                CompleteCreation();
            }
        }

        public override void ButtonPressed(bool fromTouch)
        {
            base.ButtonPressed(fromTouch);

            if (!IsMine())
                return;

            if (_isXR)
            {
                if (_placing)
                {
                    _pointerManager.GetRaycastHit(out _tempHit);
                    if (_tempHit.collider == null)
                    {
                        dialogueController.CallDialogue("Invalid location", 1);
                        return;
                    }

                    // This warning does not block the press, which still commits the location.
                    if (Application.internetReachability == NetworkReachability.NotReachable)
                        dialogueController.CallDialogue("Speech recognizer is not available due to the lack of Internet connection.", 3);

                    // Stops the pin from following the pointer, so it stays at the pressed spot
                    // until the release completes creation.
                    _placing = false;
                    _waitingForRelease = true;
                }
            }
            else
            {
                if (Input.touches.Length > 0)
                    return;

                if (!_placing)
                    return;

                _pointerManager.GetRaycastHit(out _tempHit);
                if (_tempHit.collider == null)
                {
                    dialogueController.CallDialogue("Invalid location", 1);
                    return;
                }

                CompleteCreation();
            }
        }

        void CreateTagOn(RaycastHit hit, IssueType issueType = IssueType.None)
        {
            savedHit = hit;

            var destination = hit.point;
            var normal = hit.normal;

            // The element under the hit stays selected while the screenshot is taken and is
            // deselected by whichever callback runs.
            BIMManager.TryGetGroupIDFromRaycastHit(hit, out var eleId);
            BIMManager.Instance.SelectElement(eleId);
            selection = eleId;

            Camera targetCam = GetCamera();

            Vector3 screenshotpos = targetCam.transform.position;
            ScreenshotTaker taker = ScreenshotTaker.Instance;
            // The screenshot camera copies the view camera's culling mask and clip planes, so the
            // photo shows the same layers and depth range.
            taker.RenderringCamera.cullingMask = targetCam.cullingMask;
            taker.RenderringCamera.nearClipPlane = targetCam.nearClipPlane;
            taker.RenderringCamera.farClipPlane = targetCam.farClipPlane;

            // The pin is hidden right before TakePhoto and shown again right after the call
            // returns.
            UIIssuePin.HidePreviewPin(!_isXR);
            taker.TakePhoto(screenshotpos, targetCam.transform.rotation, (string uri, Texture2D ssTexture)
            => {
                // The position passed here was captured before the photo, while the rotation and
                // camera are read again when this callback runs.
                IssueGenerator.Instance.GenerateCommentUGC(
                    _isXR, uri, screenshotpos, targetCam.transform.rotation, taker, GetCamera(), ssTexture, destination, normal, eleId
                    );

                BIMManager.Instance.DeselectElement(eleId);
                selection = -1;

                if(_isXR)
                   User.LocalInstance.XRRig._annotatingCanvasOut = false;
                ReturnToDefault();
                // A successful capture ends placement and opens the Docs page.
                UINamedPageBase.SetNamedPage(_isXR, "Docs", true);
            }, true, _isXR,
            () =>
            {
                // Cancel callback: the tool returns to placing with the pin visible, so another
                // spot can be picked.
                print("[commentmanager]screen shot is canceled");
                UIIssuePin.ShowPreviewPin(!_isXR);
                _placing = true;
                Update();
                if (_isXR)
                    User.LocalInstance.XRRig._annotatingCanvasOut = false;
                BIMManager.Instance.DeselectElement(eleId);
                selection = -1;
            },
            () => {
                // Failure callback: the tool is reset, the pin is hidden and a message appears on
                // the dialogue for the current mode.
                ReturnToDefault();
                if (!_isXR)
                {
                    DialogueController.KBInstance.CallDialogue($"Comment Creation has failed.", 1);
                }
                else
                {
                    User.LocalInstance.XRRig._annotatingCanvasOut = false;
                    DialogueController.LocalVRInstance.CallDialogue($"Comment Creation has failed.", 1);
                }
                UIIssuePin.HidePreviewPin(!_isXR);
                BIMManager.Instance.DeselectElement(eleId);
                selection = -1;
                }, eleId);
            // This runs as soon as TakePhoto returns; the callbacks above can change the pin
            // again.
            UIIssuePin.ShowPreviewPin(!_isXR);
        }

        void RefreshTagPreview(RaycastHit hit)
        {
            Vector3 destination = hit.point;
            Vector3 normal = hit.normal;

            // Only the hit point is used, so the pin's orientation is not set here.
            UIIssuePin.CreateOrUpdatePreview(destination, !_isXR); // creates or updates pin preview position
            _cursorState = "Normal";
            _cursorPos = destination;
        }

        void InputCancel()
        {
            Debug.Log("Cancel");
            ReturnToDefault();
            UIIssuePin.SetPreviewColor(HubColorManager.GetColorType(taginput.currentID), !_isXR);
        }

        void CompleteCreation()
        {
            // An invalid hit returns here and leaves _placing unchanged, with no message.
            if (_tempHit.collider == null || !ValidHit(_tempHit))
                return;
            _placing = false;
            UIIssuePin.HidePreviewPin(!_isXR);
            UIIssuePin.SetPreviewColor(HubColorManager.GetColorType(taginput.currentID), !_isXR);

            CreateTagOn(_tempHit);
        }

        public void SetUpForEditing()
        {
            // Stops placing and hides the pin without creating anything.
            _placing = false;
            UIIssuePin.HidePreviewPin(!_isXR);
        }

        void CancelCreation()
        {
            // Reached from OnDisable while still placing. It closes the desktop document editor if
            // one exists and resets the pin colour.
            _placing = false;

            if (!_isXR)
            {
                if (UIHubDocumentEditor.KBVersion != null)
                {
                    UIIssuePin.SetPreviewColor(HubColorManager.GetColorType(taginput.currentID), !_isXR);
                    UIHubDocumentEditor.KBVersion.ClosePanel();
                }
            }

            UIIssuePin.SetPreviewColor(HubColorManager.GetColorType(taginput.currentID), !_isXR);
        }
    }
}
