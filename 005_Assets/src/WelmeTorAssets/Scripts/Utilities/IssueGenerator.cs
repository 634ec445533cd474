/*
 * Builds an issue from the current tag-input panels, the clicked point, the camera and any active
 * section box. It then sends the issue to the hub backend, or to the local UGC store when
 * HttpClientHub reports HubStrings.NONE as its backend ID. GenerateCommentUGC collects the fields
 * and clipping planes into a WelmeTor.UGC.Issue and picks the route: PostIssueHub or PostIssue.
 * The hub route creates the issue first, then uploads the panorama, the screenshot and the element
 * highlight, then creates the viewport, and finally refetches and renders the issue. Each hub send
 * adds a flag to listOfSendingStill, and Update folds those flags into RXStillSending every frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using UniRx;
using WelmeTor.Common;
using WelmeTor.Common.Hub;
using Cysharp.Threading.Tasks;
using WelmeTor.Common.HTTP;

using Issue = WelmeTor.Common.Hub.Issue;
using Newtonsoft.Json.Linq;
using WelmeTor.UnityApp.UI;

namespace WelmeTor.UnityApp
{
    /// <summary>
    /// A scene singleton reached through Instance. It also owns the reusable refObj helper and the
    /// per-send progress flags.
    /// </summary>
    public class IssueGenerator : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake. Any later instance destroys its whole GameObject, so
        /// this never points at a duplicate.
        /// </summary>
        public static IssueGenerator Instance;

        /// <summary>
        /// Looked up once in Awake. If the scene has no panorama capturer it stays null, and both
        /// send paths then skip the panorama step.
        /// </summary>
        CapturePanorama.CapturePanorama _panoCam;

        void Awake()
        {
            if (Instance != null)
            {
                Debug.LogWarning("[IssueGenerator] Duplicated instance found");
                Destroy(gameObject);
                return;
            }
            Instance = this;
            _panoCam = FindObjectOfType<CapturePanorama.CapturePanorama>();
        }

        void Update()
        {
            // True while any hub send started since the list was last cleared has not yet lowered
            // its flag.
            bool stillSending = false;
            foreach (ReactiveProperty<bool> sending in listOfSendingStill)
            {
                if (sending.Value)
                    stillSending = true;
            }
            // Written every frame, but UniRx's ReactiveProperty only notifies subscribers when the
            // value actually changes.
            RXStillSending.Value = stillSending;
            // The list is replaced only when every flag is false. An index captured by
            // PostIssueHub therefore stays valid for as long as that send can still write its
            // flag.
            if (!stillSending)
                listOfSendingStill = new List<ReactiveProperty<bool>>();
        }

        #region VR comment tag generation

        /// <summary>
        /// Holds one flag per PostIssueHub call, addressed by its position in the list. Entries are
        /// never removed one at a time; only the whole list is replaced.
        /// </summary>
        private List<ReactiveProperty<bool>> listOfSendingStill = new List<ReactiveProperty<bool>>();
        /// <summary>
        /// The aggregate of listOfSendingStill, recomputed in Update.
        /// </summary>
        public ReactiveProperty<bool> RXStillSending = new ReactiveProperty<bool>();
        /// <summary>
        /// Reads each input panel for the chosen UI, VR when _isXR is true and keyboard otherwise,
        /// and uses a default wherever a panel is null. pos is the screenshot camera position,
        /// tagPos and tagNormal describe the clicked surface, and element is the clicked element
        /// ID.
        /// </summary>
        public void GenerateCommentUGC(bool _isXR, string uri, Vector3 pos, Quaternion rot, ScreenshotTaker taker, Camera targetCam, Texture2D ssTexture, Vector3? tagPos = null, Vector3? tagNormal = null, int? element = null)
        {
            // Issue type
            TagInputController currentStat = _isXR ? TagInputController.VRVersionHub : TagInputController.KBVersionHub;
            // Stays empty when the issue-type panel for this UI does not exist.
            string currentStatID = "";
            if (currentStat != null)
                currentStatID = currentStat.currentID;

            // status
            string currentStatus = "Open";
            if (_isXR ? StatusInputController.VRVersionHub : StatusInputController.KBVersionHub != null)
                currentStatus = _isXR ? StatusInputController.VRVersionHub.currentID : StatusInputController.KBVersionHub.currentID;

            // Assigned to
            string assignedTo = "";
            if (_isXR ? AssignInputController.VRVersion : AssignInputController.KBVersion != null)
                assignedTo = (_isXR ? AssignInputController.VRVersion.currentAssigned : AssignInputController.KBVersion.currentAssigned).ToString();
            // When no assignee is chosen, it falls back to the logged-in backend email if a
            // backend is set, else to the local user ID.
            if (string.IsNullOrEmpty(assignedTo))
            {
                // Check for backedn
                if (HttpClientHub.Instance.BackEndID != HubStrings.NONE)
                {
                    assignedTo = HttpClientHub.Instance.UserEmail;
                }
                else
                {
                    assignedTo = User.LocalInstance.UserId;
                }
            }

            // Due date
            DateTime dueDate = DateTime.Today.AddDays((14));
            // The default due date above is two weeks from today. For example, an issue made on
            // the 1st is due on the 15th unless the date panel overrides it.
            if (_isXR ? DateInputController.VRVersion : DateInputController.KBVersion != null)
                dueDate = _isXR ? DateInputController.VRVersion.dueDate : DateInputController.KBVersion.dueDate;

            // Issue documentation
            string Title = "";
            string text = "";
            string locationText = "";

            // Title, description and location all come from the same document editor, so they are
            // either all filled in or all left empty.
            if (_isXR ? UIHubDocumentEditor.VRVersion : UIHubDocumentEditor.KBVersion != null)
            {
                Title = _isXR ? UIHubDocumentEditor.VRVersion.TitleText : UIHubDocumentEditor.KBVersion.TitleText;
                text = _isXR ? UIHubDocumentEditor.VRVersion.DescriptionText : UIHubDocumentEditor.KBVersion.DescriptionText;
                locationText = _isXR ? UIHubDocumentEditor.VRVersion.LocationText : UIHubDocumentEditor.KBVersion.LocationText;
            }

            // Positions are kept in model space by adding BIMManager.SceneOffSet to scene
            // coordinates. The clicked point and normal are passed as null here and are filled in
            // below only when a tag position exists.
            var newIssue = UGCExtensions.NewIssue(
                currentStatus,           // Status type "Open", "Close", "ToDo"
                Title,                          // Title
                HttpClientHub.Instance.UserEmail,       // Author type
                System.DateTime.Now,        // Creation time
                currentStatID,                    // Issue type
                assignedTo,                // Assignee type
                dueDate,                    // Due date
                locationText,                   // Section detail
                text,                           // Description
                uri,                            // Uri
                element,                                       // Selected element
                pos: null,                                         // Clicked position
                normal: null,                                      // Clicked normal
                screenshotpos: pos + BIMManager.SceneOffSet      // Camera position
            );

            // Set clicked
            if (tagPos.HasValue)
            {
                // Only the position gets the scene offset, because the normal is a direction.
                // tagNormal must have a value whenever tagPos does, since .Value is read here.
                Vector3 tagPosValue = tagPos.Value + BIMManager.SceneOffSet;
                Vector3 tagNormalValue = tagNormal.Value;

                // Assign directly to your custom fields
                newIssue.x = tagPosValue.x;
                newIssue.y = tagPosValue.y;
                newIssue.z = tagPosValue.z;
                newIssue.nx = tagNormalValue.x;
                newIssue.ny = tagNormalValue.y;
                newIssue.nz = tagNormalValue.z;
            }

            // Set camera variables
            newIssue.props["CameraProjection"] = taker.RenderringCamera.orthographic ? "ortho" : "persp";
            // The clip planes, aspect and pixel height come from the ScreenshotTaker's rendering
            // camera, while the rotation comes from targetCam. Both references must be non-null.
            newIssue.props["CameraNear"] = taker.RenderringCamera.nearClipPlane;
            newIssue.props["CameraFar"] = taker.RenderringCamera.farClipPlane;
            newIssue.props["CameraAspect"] = taker.RenderringCamera.aspect;
            newIssue.props["CameraHeight"] = taker.RenderringCamera.pixelHeight;
            // The rotation is stored twice: as raw quaternion components and as Euler angles in
            // degrees.
            newIssue.props["CameraRotX"] = targetCam.transform.rotation.x;
            newIssue.props["CameraRotY"] = targetCam.transform.rotation.y;
            newIssue.props["CameraRotZ"] = targetCam.transform.rotation.z;
            newIssue.props["CameraRotW"] = targetCam.transform.rotation.w;
            newIssue.props["CameraEulerX"] = targetCam.transform.eulerAngles.x;
            newIssue.props["CameraEulerY"] = targetCam.transform.eulerAngles.y;
            newIssue.props["CameraEulerZ"] = targetCam.transform.eulerAngles.z;

            // Clicked IFC Guid if avaible
            if (newIssue.ElementId.HasValue
                && BIMManager.Instance.TryGetIFCGuidFromElementID(newIssue.ElementId.Value, out string ifcguid))
            {
                // Set only when the element ID maps to an IFC GUID in the loaded model; otherwise
                // the prop is left absent.
                newIssue.props["IFCGuid"] = ifcguid;
            }

            // Serialize Section Box if Enabled
            if (ReactiveStruct.GetGlobalValue<bool>("Session", "SectionBoxEnabled"))
            {
                // Section box state is read from the global Session store. The position is stored
                // there as a string and parsed back into a Vector3.
                Vector3 _targetPos = RenderTools.StringToVector3(ReactiveStruct.GetGlobalValue<string>("Session", "SectionBoxPos"));
                float _targetRotY = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxRotation");
                float _targetRotX = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxRotationX");
                float _targetRotZ = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxRotationZ");
                float configWidth, configHeight, configDepth;

                // This is the box's forward axis. When it points mostly up or down (dot product
                // above 0.5, i.e. within 60 degrees of vertical), height and depth swap roles. For
                // example, an X rotation of 90 turns forward into (0,-1,0), whose dot product with
                // down is 1, so the swap applies.
                Vector3 tempForward = Quaternion.Euler(_targetRotX, _targetRotY, _targetRotZ) * Vector3.forward;

                if (Vector3.Dot(tempForward, Vector3.up) > 0.5f || Vector3.Dot(tempForward, Vector3.down) > 0.5f)
                {
                    // Climb/Descend height instead of depth when looking up/down
                    configWidth = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxWidth");
                    configHeight = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxDepth");   // swapped
                    configDepth = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxHeight");   // swapped
                }
                else
                {
                    configWidth = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxWidth");
                    configHeight = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxHeight");  // normal
                    configDepth = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxDepth");      // normal
                }


                // refObj is created once and reused across calls. It only serves to turn the three
                // Euler angles into forward, right and up axes.
                if (refObj == null)
                {
                    refObj = new GameObject();
                }
                // Each of the six planes below sits at the box centre, pushed half the box size
                // along its normal. For example, centre (0,0,0), identity rotation and depth 4
                // give a front plane with normal (0,0,1) anchored at (0,0,2), and a back plane
                // with normal (0,0,-1) at (0,0,-2).
                refObj.transform.SetPositionAndRotation(_targetPos, Quaternion.Euler(_targetRotX, _targetRotY, _targetRotZ));

                // We will multiply the forward by the given length and add that to position as the anchor so the plane is scaled accordingly
                // Even though it is not the real position, this also allows for the center of the rotation to be on the plane for movement 

                // Depth / closer 
                newIssue.ClippingPlanes.Add(OffsettedClippingPlane(refObj.transform.forward, _targetPos + (refObj.transform.forward * configDepth) * 0.5f));
                // Right side
                newIssue.ClippingPlanes.Add(OffsettedClippingPlane(refObj.transform.right * -1, _targetPos + (refObj.transform.right * -1 * configWidth) * 0.5f));
                // Top Peel 
                newIssue.ClippingPlanes.Add(OffsettedClippingPlane(refObj.transform.up, _targetPos + (refObj.transform.up * configHeight) * 0.5f));

                // Back / farthest 
                newIssue.ClippingPlanes.Add(OffsettedClippingPlane(refObj.transform.forward * -1, _targetPos + (refObj.transform.forward * -1 * configDepth) * 0.5f));
                // Left side
                newIssue.ClippingPlanes.Add(OffsettedClippingPlane(refObj.transform.right, _targetPos + (refObj.transform.right * configWidth) * 0.5f));
                // Bottom Peel
                newIssue.ClippingPlanes.Add(OffsettedClippingPlane(refObj.transform.up * -1, _targetPos + (refObj.transform.up * -1 * configHeight) * 0.5f));

            }
            // Serialize Old Section Plane if Active
            else if (ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxFirstPlane") != 0f)
            {
                // Single-plane mode. SectionBoxFirstPlane holds the plane enum as a float, and
                // zero skips this branch, so no plane is written.
                float _targetRotY = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxRotation");
                float _targetRotX = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxRotationX");
                // This mode uses only the X and Y rotation, while the box above also uses Z.
                Quaternion sectionRot = Quaternion.Euler(_targetRotX, _targetRotY, 0f);
                Vector3 _targetPos = RenderTools.StringToVector3(ReactiveStruct.GetGlobalValue<string>("Session", "SectionBoxPos"));
                float depth = ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxDepth");
                // The anchor moves half the depth along the rotated forward axis. For example,
                // depth 6 looking along +Z moves it by (0,0,3).
                _targetPos = _targetPos + ((sectionRot * Vector3.forward) * depth) * 0.5f;

                // The float is cast to int and then to the enum. Any value other than the three
                // cases adds no plane.
                switch ((WelmeTorRenderControl.SectionBoxPlane)(int)ReactiveStruct.GetGlobalValue<float>("Session", "SectionBoxFirstPlane"))
                {
                    case WelmeTorRenderControl.SectionBoxPlane.Front:
                        newIssue.ClippingPlanes.Add(OffsettedClippingPlane((sectionRot * Vector3.forward).normalized, _targetPos));
                        break;

                    case WelmeTorRenderControl.SectionBoxPlane.Top:
                        // Top and Bottom ignore the rotation and use world up or down, keeping
                        // only the shifted anchor.
                        newIssue.ClippingPlanes.Add(OffsettedClippingPlane(Vector3.up, _targetPos));
                        break;

                    case WelmeTorRenderControl.SectionBoxPlane.Bottom:
                        newIssue.ClippingPlanes.Add(OffsettedClippingPlane(Vector3.up * -1, _targetPos));
                        break;
                }
            }

            // Uses the same backend check as the assignee fallback. The local path receives only
            // the issue, the UI flag, the uri and the screenshot taker.
            if (HttpClientHub.Instance.BackEndID != HubStrings.NONE)
            {
                PostIssueHub(newIssue, _isXR, uri, pos, rot, taker, targetCam, ssTexture, tagPos, tagNormal, element);
            }
            else
            {
                PostIssue(newIssue, _isXR, uri, taker);
            }



        }

        GameObject refObj;
        /// <summary>
        /// Builds the viewpoint sent to the hub: the camera position in model space, the camera's
        /// forward and up vectors, its vertical field of view, the issue's clipping planes, and
        /// extensions for the model source type and the measurement system.
        /// </summary>
        private ViewPoint CreateViewpoint(Camera targetCam, List<ClippingPlane> clippingPlanes = null, Vector3? tagPos = null)
        {
            // Only the position gets the scene offset; forward and up are directions, which a
            // translation does not change.
            Vector3 camPos = targetCam.transform.position + BIMManager.SceneOffSet;
            Vector3 camForward = targetCam.transform.forward;
            Vector3 camUp = targetCam.transform.up;
            Vector3 tagPosAdjusted = tagPos.HasValue ? tagPos.Value + BIMManager.SceneOffSet : camPos;

            // Create Viewpoint
            ViewPoint viewpoint = new ViewPoint();

            // Camera
            viewpoint.PerspectiveCamera = new HubCamera();
            viewpoint.PerspectiveCamera.CamPosition = camPos;
            viewpoint.PerspectiveCamera.CamForward = camForward;
            viewpoint.PerspectiveCamera.CamUp = camUp;
            viewpoint.PerspectiveCamera.FieldOfView = targetCam.fieldOfView;

            // Clipping planes
            viewpoint.ClippingPlanes = clippingPlanes;

            // Extensions
            viewpoint.Extensions = new WelmeTor.Json.JsonObject();
            viewpoint.Extensions["ModelType"] = new WelmeTor.Json.JsonValue(GlobalData.Manifest.Source.Type.ToString());
            // The measurement system enum is stored as its numeric value, cast to float.
            viewpoint.Extensions["Measurement"] = new WelmeTor.Json.JsonValue((float)HttpClientHub.MeasurementSystem);

            return viewpoint;
        }
        /// <summary>
        /// Returns an empty UGC unless a real element is given; null or -1 means no element was
        /// clicked. The single highlight starts with empty source and IFC IDs, and each is filled
        /// in only when its model lookup succeeds.
        /// </summary>
        private HubUGC CreateUGCPayload(int? element = null)
        {
            HubUGC tempUGC = new HubUGC();
            if (element != null && element != -1)
            {
                tempUGC.HighlightedElements.Add(new HubHighlightElement());
                tempUGC.HighlightedElements[0].Color = "#FF0000";
                tempUGC.HighlightedElements[0].SourceID = "";
                tempUGC.HighlightedElements[0].IfcGuid = "";
                tempUGC.HighlightedElements[0].ID = element.ToString();
                // TryGetProperty supplies the element's source resource ID.
                if (BIMManager.Instance.TryGetProperty(element.Value, out var prop))
                {
                    tempUGC.HighlightedElements[0].SourceID = prop.ResourceId;
                }
                if (BIMManager.Instance.TryGetIFCGuidFromElementID(element.Value, out string ifcguid))
                {
                    tempUGC.HighlightedElements[0].IfcGuid = ifcguid;
                }
            }
            return tempUGC;
        }

        /// <summary>
        /// Turns the panorama capturer's callback into something awaitable. The callback reads the
        /// captured file, uploads it under issueID and completes tcs with the returned URL. If
        /// there is no capturer, it returns null without uploading.
        /// </summary>
        private async UniTask<string> UploadPanoromaScreenshotAndGetURL(ScreenshotTaker taker, string panoImageName, string issueID)
        {
            if (_panoCam == null)
            {
                Debug.Log("Cant find panorama photo taker");
                return null;
            }
            // The capture is written to the system temp folder, and the callback then reads it
            // back from the path it reports.
            _panoCam.saveImagePath = System.IO.Path.GetTempPath();
            // The capture uses the rendering camera with its rotation set to identity.
            taker.RenderringCamera.transform.rotation = Quaternion.identity;

            // Set inside the callback when the upload throws; tcs then completes with null. The
            // exception is raised only after the await, so the caller's catch in PostIssueHub
            // handles it.
            bool error = false;
            // Both branches use TrySetResult, so a second completion is ignored instead of
            // throwing.
            var tcs = new System.Threading.Tasks.TaskCompletionSource<string>();
            _panoCam.CaptureScreenshotAsync(
                panoImageName,
                taker.RenderringCamera,
                async (string filePath) =>
            {
                Debug.Log(filePath);
                byte[] fileData = System.IO.File.ReadAllBytes(filePath);

                // upload
                try
                {
                    string panoUrl = await HubGlobal.UploadScreenshotAndGetURL(issueID, fileData, "jpg");
                    tcs.TrySetResult(panoUrl);
                }
                catch
                {
                    error = true;
                    tcs.TrySetResult(null);
                }
                return;
            });
            string panoURL = await tcs.Task;
            // handle for async dont crash
            if (error)
            {
                throw new Exception();
            }

            return panoURL;

        }

        /// <summary>
        /// Runs as async void, so control returns to GenerateCommentUGC at the first await.
        /// Failures are reported only through logs, dialogues, the send flag and FailedIssue. The
        /// order is: show a placeholder, create the issue, upload the panorama, upload the
        /// screenshot and create the UGC in parallel, create the viewport, remove the placeholder,
        /// refetch and render, then broadcast the ID.
        /// </summary>
        private async void PostIssueHub(WelmeTor.UGC.Issue newissueData, bool _isXR, string uri, Vector3 pos, Quaternion rot, ScreenshotTaker taker, Camera targetCam, Texture2D ssTexture, Vector3? tagPos = null, Vector3? tagNormal = null, int? element = null)
        {
            string strIssue = null;

            // Start listening for tag finished uploading
            int sendingRXint = listOfSendingStill.Count;
            // The index is taken before Add, so it addresses the flag added here. The flag stays
            // true until one of the exits below clears it.
            listOfSendingStill.Add(new ReactiveProperty<bool>());
            listOfSendingStill[sendingRXint].Value = true;

            // Setup viewpoint and ugc
            ViewPoint _viewPoint = CreateViewpoint(targetCam, newissueData.ClippingPlanes, tagPos);
            HubUGC ugcPayload = CreateUGCPayload(element);

            // Show temp issue
            HubIssue _tempIssue = newissueData.ConvertIssueToHubIssue();
            // The placeholder shows the local viewpoint at once, before anything is uploaded.
            _tempIssue.Viewports[0] = _viewPoint;
            _tempIssue.UGC = element.HasValue && element != -1 ? ugcPayload : null;
            // The placeholder gets a new extensions object. The payload copy below writes
            // PinNormal into the Extensions that ConvertIssueToHubIssue returned.
            _tempIssue.Extensions = new WelmeTor.Json.JsonObject();
            // Write normal in extensions for the ribbons
            if (newissueData.nx != null)
            {
                // nx, ny and nz are set together from tagNormal, so checking nx covers all three
                // casts.
                _tempIssue.Extensions["PinNormal"] = new WelmeTor.Json.JsonArray
                {
                    new WelmeTor.Json.JsonValue((float)newissueData.nx),
                    new WelmeTor.Json.JsonValue((float)newissueData.ny),
                    new WelmeTor.Json.JsonValue((float)newissueData.nz)
                };
            }
            // Adds the placeholder with the captured texture. It is removed once the viewport
            // exists, or replaced by a failed entry through FailedIssue.
            UIDocsPage.InitTempDocIssueItem(_tempIssue, ssTexture);

            // Build Payload
            HubIssue _payloadIssue = newissueData.ConvertIssueToHubIssue();
            // The payload copy is not given the local viewpoint; the viewport is created by its
            // own request once the screenshot URLs are known.
            _payloadIssue.UGC = element.HasValue && element != -1 ? ugcPayload : null;
            // Write normal in extensions for the ribbons
            if (newissueData.nx != null)
            {
                _payloadIssue.Extensions["PinNormal"] = new WelmeTor.Json.JsonArray
                {
                    new WelmeTor.Json.JsonValue((float)newissueData.nx),
                    new WelmeTor.Json.JsonValue((float)newissueData.ny),
                    new WelmeTor.Json.JsonValue((float)newissueData.nz)
                };
            }
            // Round-trips through JSON to turn the HubIssue into the Issue type that CreateIssue
            // accepts.
            strIssue = HubGlobal.SerializeJSON(_payloadIssue);

            // Ensure ModifiedDate is set
            Issue payloadIssue = HubGlobal.ConvertJSON<Issue>(strIssue);
            // A new issue starts with its modified date equal to its creation date.
            payloadIssue.ModifiedDate = payloadIssue.CreationDate;

            // Create issue 
            WelmeTor.Common.HTTP.HttpClient.Response<Issue> resp = await HubGlobal.AppHubClient.CreateIssue(
                HubGlobal.OrganizationID,
                HubGlobal.ProjectID,
                payloadIssue
            );
            // A non-empty ErrorMessage marks failure. The message goes to whichever keyboard and
            // VR dialogue controllers exist, the flag is cleared, and the placeholder is marked
            // failed.
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                Debug.LogWarning($"[HubClient] CreateIssue Failed. StatusCode: {resp.StatusCode}. Error: {resp.ErrorMessage}");
                Debug.Log("[CommentManager][HUB testing] Upload failed " + newissueData.Title);
                if (DialogueController.KBInstance != null)
                    DialogueController.KBInstance.CallDialogue("Issue '" + newissueData.Title + "' has failed to send to " + HttpClientHub.Instance.BackEndID, 5);
                if (DialogueController.LocalVRInstance != null)
                    DialogueController.LocalVRInstance.CallDialogue("Issue '" + newissueData.Title + "' has failed to send to " + HttpClientHub.Instance.BackEndID, 5);

                listOfSendingStill[sendingRXint].Value = false;

                FailedIssue(_tempIssue, ssTexture);
                return;
            }

            // The server-assigned ID and Index are copied onto both local copies. issueID keys
            // every upload and request that follows.
            Issue receivedIssue = resp.Results;
            string issueID = receivedIssue.ID;
            newissueData.ID = receivedIssue.ID;
            newissueData.Index = receivedIssue.Index;
            _payloadIssue.ID = receivedIssue.ID;
            _payloadIssue.Index = receivedIssue.Index;

            string ssURL = null;
            string panoURL = null;
            // Encoded here, before the thread-pool tasks below, which receive only the byte array.
            byte[] ssBytes = ssTexture.EncodeToJPG();

            // Upload and create ugc async
            if (ReactiveStruct.GetGlobalValue<bool>(_isXR ? "VRUI" : "KBUI", "PanoramaScreenshot"))
            {
                // The panorama name comes from the uri's last path segment with thumbnail.jpg
                // replaced. For example, C:\shots\a/x_thumbnail.jpg gives x_panorama.
                string panoImageName = uri.Split('\\').Last().Split('/').Last().Replace("thumbnail.jpg", "panorama");

                // A panorama failure ends the send before the screenshot, UGC and viewport steps,
                // even though the issue already exists on the server.
                try
                {
                    panoURL = await UploadPanoromaScreenshotAndGetURL(taker, panoImageName, issueID);
                }
                catch (Exception e)
                {
                    Debug.LogError($"[HubClient] Panorama upload failed. Error: {e}");
                    listOfSendingStill[sendingRXint].Value = false;
                    FailedIssue(_tempIssue, ssTexture);
                    return;
                }
            }

            try
            {
                // Both tasks run on the thread pool and are awaited together, so an exception from
                // either one lands in the catch below. The UGC is posted even when no element was
                // clicked, as an empty payload.
                await UniTask.WhenAll(new List<UniTask>()
                    {   
                        // issue viewport and create thumbnail first
                        UniTask.RunOnThreadPool(async () =>
                        {   
                            // Upload thumbnail if captured
                            // Post viewport has to be before UGC otherwise the thumnail will not be able to finish creating
                            string _ssURL = await HubGlobal.UploadScreenshotAndGetURL(issueID, ssBytes, "jpg", false);
                            // This captured variable is written inside the task and read only
                            // after WhenAll completes.
                            ssURL = _ssURL;
                        }),
                        // Create UGC and Upload
                        UniTask.RunOnThreadPool(async () =>
                        {
                            // Create UGC
                            JObject payload = HubGlobal.ConvertJSON<JObject>(HubGlobal.SerializeJSON(ugcPayload));
                            WelmeTor.Common.HTTP.HttpClient.Response<JObject> respUGC = await HubGlobal.AppHubClient.CreateIssueUGC(
                                HubGlobal.OrganizationID,
                                HubGlobal.ProjectID,
                                issueID,
                                payload
                            );
                            if (!string.IsNullOrEmpty(respUGC.ErrorMessage))
                            {
                                Debug.LogWarning($"[HubClient] CreateIssueUGC Failed. StatusCode: {respUGC.StatusCode}. Error: {respUGC.ErrorMessage}");
                                // Throwing here turns a UGC error response into a failure of
                                // WhenAll.
                                throw new Exception();
                            }
                        }),
                    });
            }
            catch (Exception e)
            {
                Debug.LogError($"[HubClient] Failed async tasks errors. Error: {e}");
                if (DialogueController.KBInstance != null)
                    DialogueController.KBInstance.CallDialogue($"Issue #{receivedIssue.Index} is created but Tag upload failed.", 5);
                if (DialogueController.LocalVRInstance != null)
                    DialogueController.LocalVRInstance.CallDialogue($"Issue #{receivedIssue.Index} is created but Tag upload failed.", 5);

                listOfSendingStill[sendingRXint].Value = false;

                FailedIssue(_tempIssue, ssTexture);
                return;
            }

            // Viewport payload build
            _viewPoint.Screenshot = ssURL;
            // The panorama URL stays null when the panorama setting is off or no capturer exists.
            _viewPoint.AdditionalScreenshots.Panorama = panoURL;
            _viewPoint.IssueID = issueID;

            // Create viewport
            WelmeTor.Common.Hub.Viewport viewportPayload = HubGlobal.ConvertJSON<WelmeTor.Common.Hub.Viewport>(HubGlobal.SerializeJSON(_viewPoint));
            // The same JSON round-trip converts the local ViewPoint into the Viewport type that
            // the create call accepts.
            WelmeTor.Common.HTTP.HttpClient.Response<WelmeTor.Common.Hub.Viewport> viewportResp = await HubGlobal.AppHubClient.CreateIssueViewport(HubGlobal.OrganizationID, HubGlobal.ProjectID, issueID, viewportPayload);
            if (!string.IsNullOrEmpty(viewportResp.ErrorMessage))
            {
                Debug.LogWarning($"[HubClient] CreateIssueViewport Failed. StatusCode: {viewportResp.StatusCode}. Error: {viewportResp.ErrorMessage}");
                if (DialogueController.KBInstance != null)
                    DialogueController.KBInstance.CallDialogue($"Issue #{receivedIssue.Index} is created but Viewport creation failed.", 5);
                if (DialogueController.LocalVRInstance != null)
                    DialogueController.LocalVRInstance.CallDialogue($"Issue #{receivedIssue.Index} is created but Viewport creation failed.", 5);

                listOfSendingStill[sendingRXint].Value = false;

                FailedIssue(_tempIssue, ssTexture);
                return;
            }

            // Remove temp
            UIDocsPage.RemoveTempDocIssueItem(_tempIssue);


            // Refetch Issue
            resp = await HubGlobal.AppHubClient.GetIssue(HubGlobal.OrganizationID, HubGlobal.ProjectID, issueID, forceRefresh: true);
            // If the refetch fails, the payload copy keeps its own data plus the viewport returned
            // by the create call. Otherwise it is replaced by the server's full version.
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                Debug.LogWarning($"[HubClient] GetIssue Failed. StatusCode: {resp.StatusCode}. Error: {resp.ErrorMessage}");
                Debug.LogWarning("[PostIssueHub] Failed to refetch issue. Using cached data");

                ViewPoint receivedViewport = HttpClient.ConvertJSON<ViewPoint>(HubGlobal.SerializeJSON(viewportResp.Results));
                _payloadIssue.Viewports[0] = receivedViewport;
            }
            else
            {
                strIssue = HubGlobal.SerializeJSON(resp.Results);

                _payloadIssue = HttpClient.ConvertJSON<HubIssue>(strIssue);
            }

            // The flag is cleared only after every request has finished. The issue is then
            // rendered locally and its ID is broadcast.
            listOfSendingStill[sendingRXint].Value = false;

            // Generate Issue
            UGCManager.Instance.GenerateSingleIssue(_payloadIssue);

            // Send Webscocket issue
            WelmeTor.UnityApp.HttpClientHub.Instance.SendIssue(issueID);
        }

        /// <summary>
        /// Marks a placeholder as failed by re-adding it with Index -1 in place of a server index.
        /// </summary>
        void FailedIssue(HubIssue _tempIssue, Texture2D ssTexture)
        {
            UIDocsPage.RemoveTempDocIssueItem(_tempIssue);

            _tempIssue.Index = -1;
            UIDocsPage.InitTempDocIssueItem(_tempIssue, ssTexture);
        }

        /// <summary>
        /// The local path, used when there is no backend. The author is the local user, and the
        /// index comes from UGCManager's counter by post-increment, so a counter of 7 gives index 7
        /// and leaves 8. The issue is stored at once, and any panorama is written back to it later.
        /// </summary>
        private void PostIssue(WelmeTor.UGC.Issue newissueData, bool _isXR, string uri, ScreenshotTaker taker)
        {
            newissueData.CreationAuthor = User.LocalInstance.UserId;
            newissueData.Index = UGCManager.Instance.IssueIndexCount++;
            Debug.Log("TESTING INDEX = sending  " + newissueData.Title + " status " + newissueData.Type);

            // Clicked IFC Guid if avaible
            if (newissueData.ElementId.HasValue
                && BIMManager.Instance.TryGetIFCGuidFromElementID(newissueData.ElementId.Value, out string ifcguid))
            {
                newissueData.props["IFCGuid"] = ifcguid;
            }

            // Create Issue
            string issueGUID = UGCManager.Instance.CreateOrUpdate(newissueData);

            // CreateOrUpdate has already run, so returning early when there is no capturer leaves
            // the stored issue without a panorama.
            if (ReactiveStruct.GetGlobalValue<bool>(_isXR ? "VRUI" : "KBUI", "PanoramaScreenshot"))
            {
                if (_panoCam == null)
                {
                    Debug.Log("Cant find panorama photo taker");
                    return;
                }
                _panoCam.saveImagePath = System.IO.Path.GetTempPath();
                taker.RenderringCamera.transform.rotation = Quaternion.identity;

                // Uses the same name derivation as the hub path, but the upload result is handled
                // in a callback instead of being awaited.
                _panoCam.CaptureScreenshotAsync(uri.Split('\\').Last().Split('/').Last().Replace("thumbnail.jpg", "panorama"), taker.RenderringCamera, new Action<string>((string filePath) =>
                {
                    Debug.Log(filePath);
                    byte[] fileData = System.IO.File.ReadAllBytes(filePath);

                    // upload
                    HttpClient.Instance.Upload("image", fileData, "pano.jpg", (rq, rsp) =>
                    {
                        if (rsp != null && rsp.IsSuccess)
                        {
                            Debug.Log(rsp.DataAsText);

                            // update comment's image uri
                            Dictionary<string, string> dict = HttpClient.ConvertJSON<Dictionary<string, string>>(rsp.DataAsText);
                            // The upload response is parsed as a string dictionary, and its uri
                            // entry becomes the PanoramaUri prop.
                            newissueData.props["PanoramaUri"] = dict["uri"];

                            // Passing the GUID returned by the first CreateOrUpdate targets the
                            // same stored issue.
                            UGCManager.Instance.CreateOrUpdate(newissueData, guid: issueGUID);
                        }
                        else
                        {
                            Debug.Log(rsp != null ? rsp.Message : "Panorama upload failed");
                        }
                    });
                }));



            }
        }

        #endregion
        /// <summary>
        /// Converts a scene-space anchor into a stored plane. It adds the scene offset, maps the
        /// result through the BIM scene transform and keeps the direction as given.
        /// </summary>
        ClippingPlane OffsettedClippingPlane(Vector3 _dir, Vector3 _pos)
        {
            _pos += BIMManager.SceneOffSet;

            Vector3 offsetPos = BIMManager.Instance.GetSceneTransform().TransformPoint(_pos);
            ClippingPlane _tempSP = new ClippingPlane();
            _tempSP.planeDir = _dir;
            // planePos becomes the plane's point closest to the world origin, so any anchor on the
            // same plane yields the same stored position.
            _tempSP.planePos = ClosestPointToOrigin(_tempSP.planeDir, offsetPos);

            return _tempSP;
        }

        /// <summary>
        /// Function to get the closet point to origin of the section plane.
        /// I need to know the pos that it has to move from the origin to reach the section plane, I only have the direction of the plane being its front/normal vector and its the position
        /// I found this method:
        /// To achieve this, you need to find the relative distance from the original to the position (t) and then use that value multiplied by the normalized direction to move from the origin to the position.
        ///t = Unity.dot(position, n.normalized);
        ///Assuming n is the direction that you are facing an object or plane. To go from origin to this object/plane you just need u = tn.normalized.
        ///http://answers.unity3d.com/questions/1015637/how-to-find-the-point-on-a-plane-closest-to-the-or.html
        ///It is a simple math thing, in a 3d space, we have the equation to a plane;
        ///Plane = a * x + b * y + h * z = d;
        ///Where a , b , c is your Normal or direction of the plane.
        ///x , y , z is the point on the plane.
        ///d is the distance from the plane to origin.
        ///So, knowing that, how can we find a point that goes through origin and towards the plane of normal direction a,b,c?
        ///We know that each x , y , z goes from 0 to 1 ( from origin of 0 to 1,1,1 that is the position of the plane for example), therefore, your point is:
        ///(a * t , b * t, c * t) for t = 0 to 1.
        ///&lt;h4&gt;To Find Point along the normal of a plane just get the distance and multiply it as t &gt; 0.&lt;/h4&gt;
        /// </summary>
        /// <param name="_dir">itself</param>
        /// <param name="_pos">itself</param>
        public Vector3 ClosestPointToOrigin(Vector3 _dir, Vector3 _pos)
        {
            // Unity's Plane normalizes the normal. For example, normal (0,0,2) through (3,4,5) is
            // the plane z=5, whose closest point to the origin is (0,0,5).
            Plane _tempPlane = new Plane(_dir, _pos);

            return _tempPlane.ClosestPointOnPlane(new Vector3(0, 0, 0));
        }
    }
}
