/*
 * Shows one issue as a list item and carries the actions for it. Setup keeps the issue and fills
 * in its text, tags, thumbnail, backend logo and button states; the full layout also gets the
 * creator, creation date and description. Thumbnails come from a shared cache keyed by screenshot
 * path, from a session folder on disk in standalone mode, or from an HTTP download that is shown
 * only if it is still this item's latest request. Button handlers teleport to the issue's
 * viewpoint, open its web page, show comments or details, and delete it. Teleport also captures
 * and uploads a screenshot when the issue has none.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using static WelmeTor.UnityApp.HttpClient;
using WelmeTor.Common.Hub;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WelmeTor.UnityApp.UI.Scenes.Viewer;
using WelmeTor.Viewer;
using UniRx;

using System.IO;


#endregion

namespace WelmeTor.UnityApp.UI
{
    public class UIIssueItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Key into UGCManager.Instance.issueDictionary for Teleport and Delete. InternalSetup and
        /// UpdateGUID always set it together with HubId.
        /// </summary>
        public string _guid;
        public string HubId;
        /// <summary>
        /// When true, InternalSetup stops before filling the maximized fields (creator, creation
        /// date, description).
        /// </summary>
        public bool _compact;
        public bool _editor;

        [SerializeField] public Text txtIndex;
        [SerializeField] private Text txtTitle;
        [SerializeField] private Text txtType;
        [SerializeField] private GameObject _typeTag;
        [SerializeField] public Text txtStatus;
        [SerializeField] private GameObject _statusTag;
        [SerializeField] public Text txtAssignedTo;
        [SerializeField] public Text txtDueDateTime;
        [SerializeField] private Image _thumbnail;
        [SerializeField] private Sprite _emptyBim360Sprite;
        [SerializeField] private Sprite _WelmeTorLogo;
        [SerializeField] private Sprite _loadingSprite;
        [SerializeField] private Color _WelmeTorColor;
        [SerializeField] private Sprite _bimTrackLogo;
        [SerializeField] private Color _bimTrackColor;
        [SerializeField] private Sprite _fulcrumLogo;
        [SerializeField] private Color _fulcrumColor;
        [SerializeField] private Image _logo;
        [SerializeField] private Image _logoBG;

        [Header("Maximized Fields")]
        [SerializeField] private Text txtCreator;
        [SerializeField] private Text txtCreatorDateTime;
        [SerializeField] private Text txtElementID;
        [SerializeField] public Text txtLocation;
        [SerializeField] public Text txtDescription;
        /// <summary>
        /// Clipping planes copied from the issue's first viewport. InternalSetup only appends to
        /// this list, so ClearAll must run before an item is reused for another issue.
        /// </summary>
        private List<ClippingPlane> planesList= new List<ClippingPlane>();

        [Header("Editor Fields")]
        [SerializeField] private GameObject _EditButton;
        //MARK:Button
        [Header("Button Fields")]
        [SerializeField] private GameObject _buttonList;
        [SerializeField] private GameObject _deleteButton;
        [SerializeField] private RectTransform _teleportButton;
        [SerializeField] private GameObject _hubButton;
        [SerializeField] private GameObject _commentButton;
        public HubIssue _hubIssue;

        /// <summary>
        /// Camera pose from the first viewport. Teleport uses it to capture a screenshot when the
        /// issue has none.
        /// </summary>
        private Vector3 _location;
        private Quaternion _orientation;
        /// <summary>
        /// Screenshot path of the first viewport. While it is empty, Teleport captures and uploads
        /// a new screenshot; after a successful upload it holds the new URL.
        /// </summary>
        private string ssPath;

        /// <summary>
        /// Resets per-issue state before reuse: clears accumulated clipping planes and shows the
        /// loading sprite until GetThumbnail replaces it.
        /// </summary>
        public void ClearAll()
        {
            planesList = new List<ClippingPlane>();
            _thumbnail.sprite = _loadingSprite;
        }
        public void Setup(HubIssue issue)
        {
            _hubIssue = issue;
            InternalSetup(issue);

            if (_buttonList != null)
            {
                // The button row starts hidden and is only shown while the pointer hovers (see
                // OnPointerEnter/OnPointerExit).
                _buttonList.SetActive(false);
            }
        }

        private void InternalSetup(HubIssue issue)
        {
            // A default ViewPoint stands in when the issue has no viewports, so the screenshot
            // check and ssPath below see an empty screenshot and _location/_orientation keep their
            // earlier values.
            ViewPoint viewPoint = new ViewPoint();
            if (issue.Viewports != null && issue.Viewports.Count > 0)
            {
                viewPoint = issue.Viewports[0];
                _location = viewPoint.PerspectiveCamera.CamPosition;
                // Builds the camera rotation from the stored forward and up vectors so Teleport
                // can reproduce the same view for a screenshot.
                _orientation = Quaternion.LookRotation(viewPoint.PerspectiveCamera.CamForward, viewPoint.PerspectiveCamera.CamUp);
            }
            HubId = issue.ID;

            // The hub link button is hidden for the Local backend and shown for every other
            // backend.
            if (HubGlobal.BackendID == HubGlobal.BackendType.Local)
            {
              _hubButton.SetActive(false);
            }
            else
            {
                _hubButton.SetActive(true);
            }
          
            // Index 0 is the "Sending" state shown below, so hub, delete and edit are disabled.
            // Every other index, including -1 ("Failed"), enables them.
            if (issue.Index == 0)
            {
                _hubButton.GetComponent<Button>().interactable = false;
                _deleteButton.GetComponent<Button>().interactable = false;
                _EditButton.GetComponent<Button>().interactable = false;
            }
            else
            {
                _hubButton.GetComponent<Button>().interactable = true;
                _deleteButton.GetComponent<Button>().interactable = true;
                _EditButton.GetComponent<Button>().interactable = true;

            }

            // Example: Index 0 gives "Sending", -1 gives "Failed", 12 gives "#12".
            txtIndex.text = issue.Index == 0 ? "Sending" : (issue.Index == -1 ? "Failed" : "#" + issue.Index);
            txtTitle.text = issue.Title;
            // Forces an immediate layout pass on the title's parent so its size fits the new text
            // in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(txtTitle.transform.parent.GetComponent<RectTransform>());

            UpdateTag(txtType, _typeTag, issue.Type, true);
            UpdateTag(txtStatus, _statusTag, issue.Status, false);

            // Shows only the part before "@" for email-style assignees ("name@host" becomes
            // "name"). A null value passes through unchanged.
            txtAssignedTo.text = (issue.AssignedTo != null && issue.AssignedTo.Contains("@")) ? issue.AssignedTo.Split(char.Parse("@"))[0] : issue.AssignedTo;
            // A DueDate left at default has year 1 and shows as an empty string.
            txtDueDateTime.text = issue.DueDate.Year > 1 ? ToStringDate(issue.DueDate) : "";

            if (!string.IsNullOrEmpty(viewPoint.Screenshot))
            {
                GetThumbnail(viewPoint.Screenshot);
            }
            else
            {
                // Without a screenshot, the thumbnail falls back to a per-backend placeholder
                // chosen from HttpClientHub's backend string.
                _thumbnail.sprite = HttpClientHub.Instance.BackEndID == HubStrings.BIM360 ? _emptyBim360Sprite : HttpClientHub.Instance.BackEndID == HubStrings.BIMTrack ? _bimTrackLogo : _WelmeTorLogo;
            }

            if(HttpClientHub.Instance.BackEndID == HubStrings.WELMETOR)
            {
                _logo.sprite = _WelmeTorLogo;
                _logoBG.color = _WelmeTorColor;
            }
            else if(HttpClientHub.Instance.BackEndID == HubStrings.BIMTrack)
            {
                _logo.sprite = _bimTrackLogo;
                _logoBG.color = _bimTrackColor;
            }
            // The switch on HubGlobal.BackendID sets the logo again and overrides the
            // HttpClientHub check above. The case that only breaks keeps whatever logo that check,
            // or the prefab, already set.
            try
            {
                switch (HubGlobal.BackendID)
                {
                    case HubGlobal.BackendType.BIMTrack:
                        _logo.sprite = _bimTrackLogo;
                        _logoBG.color = _bimTrackColor;
                        break;
                    case HubGlobal.BackendType.Fulcrum:
                        _logo.sprite = _fulcrumLogo;
                        _logoBG.color = _fulcrumColor;
                        break;
                    case HubGlobal.BackendType.BIM360:
                        break;
                    case HubGlobal.BackendType.WelmeTor:
                    default:
                        _logo.sprite = _WelmeTorLogo;
                        _logoBG.color = _WelmeTorColor;
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("[GoToHubIssue] Error. {0}", e));
                Application.OpenURL("https://welmetor.com");
            }

            ssPath = viewPoint.Screenshot;
            _guid = issue.ID;

            // Delete permission is only checked for backends other than the default one and Local.
            // If assignees are not loaded yet, the check is deferred to the loaded event;
            // otherwise it runs at once.
            if ((HubGlobal.BackendID != HubGlobal.BackendType.WelmeTor))
            {
                if (!HubGlobal.BackendID.Equals(HubGlobal.BackendType.Local))
                {
                    if (!AssignInputController.AssigneeLoadStatus)
                    {
                        AssignInputController.OnAssigneeLoadedStatus += CheckDeletePermission;
                    }
                    else
                    {
                        CheckDeletePermission();
                    }
                }
            }
            // This if governs the foreach below, so planes are copied only when a real viewport
            // was read.
            if (issue.Viewports != null && issue.Viewports.Count > 0)
            foreach (var item in viewPoint.ClippingPlanes)
            {
                planesList.Add(item);
            }

            if (_compact)
            {
                return;
            }

            // These maximized fields may be unassigned in the layout, so each is null-checked
            // before use. Only the creator name is trimmed at "@", the same way as the assignee.
            if (txtCreator != null)
                txtCreator.text = (issue.CreationAuthor).Contains("@") ? issue.CreationAuthor.Split(char.Parse(@"@"))[0] : issue.CreationAuthor;
            if (txtCreatorDateTime != null)
                txtCreatorDateTime.text = ToStringDate(issue.CreationDate);
            // An empty description hides the whole description container, not just the text.
            if (string.IsNullOrEmpty(issue.Description))
            {
                txtDescription.gameObject.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                txtDescription.gameObject.transform.parent.gameObject.SetActive(true);
                txtDescription.text = issue.Description;
            }
        }

        /// <summary>
        /// Disables delete when running standalone, when the current user's permissions deny
        /// delete, or for the one backend type named in the condition. If the user is not found,
        /// canDelete stays true and only those other conditions apply.
        /// </summary>
        private void CheckDeletePermission()
        {
            bool canDelete = true;
            ProjectUser localProjUser = null;
            try
            {
                // First throws when no user's email matches, and that is caught and logged below,
                // leaving localProjUser null.
                localProjUser = HubColorManager.USERList.First(a => a.Email == HttpClientHub.Instance.UserEmail);
            }
            catch(Exception e)
            {
                Debug.LogError("[UIIssueItems] Internal SetUp var LocalProjUser exeption"+ e.Message);
            }

            if (localProjUser != null)
            {
                canDelete = localProjUser.Permissions.Delete;
            }

            if (GlobalData.Options.IsStandalone || !canDelete || HubGlobal.BackendID == HubGlobal.BackendType.Fulcrum)
            {
                _deleteButton.GetComponent<Button>().interactable = false;
                // Attaches a hover tooltip that explains why the button is disabled.
                TooltipHoverTrigger.AttachHoverTipTrigger(_deleteButton, new ReactiveProperty<bool>(true), new ReactiveProperty<string>("Deleting Permission not granted."));
            }
        }


        /// <summary>
        /// Replaces the ID and index of an item already set up, for example a "Sending" item, and
        /// refreshes the hub button's visibility. It does not change the buttons' interactable
        /// state.
        /// </summary>
        public void UpdateGUID(string guid,int index)
        {
            print("generating ui Updating UI INSIDE "+guid);
            HubId = guid;
            _guid = guid;
            txtIndex.text = "#" + index;

            if (HubGlobal.BackendID == HubGlobal.BackendType.Local)
            {
                _hubButton.SetActive(false);
            }
            else
            {
                _hubButton.SetActive(true);
            }
        }

        private string ToStringDateTime(DateTime time)
        {
            // Converts to local time first; renders as day, abbreviated month, two-digit year and
            // 24-hour time.
            return time.ToLocalTime().ToString("d MMM yy HH:mm");
        }

        private string ToStringDate(DateTime time)
        {
            // Converts to local time first; renders as day without padding, abbreviated month and
            // four-digit year.
            return time.ToLocalTime().ToString("d MMM yyyy");
        }

        //UI thumbnail setting
        public void GetThumbnail(string path)
        {
            // Records the latest path requested for this item, so a late download for an older
            // path is cached but not shown.
            LoadingThisThumbnail = path;
            // A cache hit builds a sprite straight from the shared texture, with its pivot at the
            // bottom-left and 100 pixels per unit.
            if (UIDocsPage.ssDictionary.ContainsKey(path) && _thumbnail != null)
            {
                Texture2D tempTexture = UIDocsPage.ssDictionary[path];
                _thumbnail.sprite = Sprite.Create(tempTexture, new Rect(0, 0, tempTexture.width, tempTexture.height), new Vector2(0, 0), 100f);
                _thumbnail.sprite.texture.wrapMode = TextureWrapMode.Clamp;
                _thumbnail.enabled = true;
            }
            else
            {
                if (GlobalData.Options.IsStandalone)
                {
                    // Standalone mode drops the first nine characters of the path and reads the
                    // rest from the session folder under GlobalData.Options.FolderName.
                    string newString = path.Remove(0, 9);
                    string filePath = GlobalData.Options.FolderName + "/session" + newString;
                    byte[] imgData = System.IO.File.ReadAllBytes(filePath);
                    // The 64×64 size is only initial; LoadImage resizes the texture to the decoded
                    // image.
                    Texture2D imgTexture = new Texture2D(64, 64, TextureFormat.ARGB32, false);

                    // Finally, send that pixel data to our texture
                    imgTexture.LoadImage(imgData);
                    imgTexture.name = Path.GetFileNameWithoutExtension(filePath);
                    _thumbnail.sprite = Sprite.Create(imgTexture, new Rect(0, 0, imgTexture.width, imgTexture.height), new Vector2(0, 0), 100f);
                    _thumbnail.sprite.texture.wrapMode = TextureWrapMode.Clamp;
                    _thumbnail.enabled = true;

                    // Caches the decoded texture under the original path so later items with the
                    // same path hit the cache branch.
                    UIDocsPage.ssDictionary[path] = imgTexture;
                }
                else
                {
                    // Asynchronous download. The callback handles three cases: another item
                    // already cached the path, this item has since asked for a different path, or
                    // the result should be shown.
                    HttpResourceManager.GetThumbnail(path).Subscribe(a =>
                    {
                        if (_thumbnail != null)
                        {
                            // When another load already cached this path, re-entering GetThumbnail
                            // takes the cache branch, but only if this path is still the latest
                            // request.
                            if (UIDocsPage.ssDictionary.ContainsKey(path))
                            {
                                if (LoadingThisThumbnail != path)
                                    return;
                                GetThumbnail(path);
                                return;
                            }

                            // A stale result is still cached for other items but not shown here,
                            // so an item reused for another issue keeps its newer thumbnail.
                            if (LoadingThisThumbnail != path)
                            {
                                UIDocsPage.ssDictionary[path] = a;
                                return;
                            }

                            _thumbnail.sprite = Sprite.Create(a, new Rect(0, 0, a.width, a.height), new Vector2(0, 0), 100f);
                            _thumbnail.sprite.texture.wrapMode = TextureWrapMode.Clamp;
                            _thumbnail.enabled = true;
                            UIDocsPage.ssDictionary[path] = a;
                        }
                    });
                }
            }
        }
        string LoadingThisThumbnail;
        /// <summary>
        /// Shows a texture the caller already has, bypassing the cache and the LoadingThisThumbnail
        /// check.
        /// </summary>
        public void SetThumbnail(Texture2D texture)
        {
            _thumbnail.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100f);
            _thumbnail.sprite.texture.wrapMode = TextureWrapMode.Clamp;
            _thumbnail.enabled = true;
        }

        public void Teleport()
        {
            // Only the UI owned by the local user can trigger a teleport.
            if (!UserUIRoot.IsMine(transform))
                return;

            User user = GetComponentInParent<User>();
            user.ChangeViewState(false);
            // The XR rig and the keyboard/mouse user use separate teleport routines.
            if (UserUIRoot.IsXR(transform))
                user.TeleportToIssueXR(this._hubIssue);
            else
                user.TeleportToIssueKB(this._hubIssue);

            UIIssuePin.HighlightPin(_hubIssue);

            // Issues that already have a screenshot stop here. Otherwise a photo is taken from the
            // stored viewpoint, shifted by the scene offset into scene coordinates.
            if (!string.IsNullOrEmpty(ssPath))
                return;

            ScreenshotTaker.Instance.TakePhoto(_location - BIMManager.SceneOffSet, _orientation, async (uri, ssTexture) =>
            {
                // The issue is looked up again by _guid when the photo is ready, so an issue
                // removed meanwhile is skipped.
                if (!UGCManager.Instance.issueDictionary.ContainsKey(_guid))
                    return;

                HubIssue _issue = UGCManager.Instance.issueDictionary[_guid];
                string issueID = _issue.ID;
                ViewPoint _viewPoint = new ViewPoint();

                bool isCreatedInBackendPlatform;
                if ((_issue.Extensions != null) && _issue.Extensions.ContainsKey("CreatedInBackendPlatform") && _issue.Extensions["CreatedInBackendPlatform"] != null)
                {
                    isCreatedInBackendPlatform = _issue.Extensions["CreatedInBackendPlatform"].AsBoolValue;
                }
                else
                {
                    isCreatedInBackendPlatform = false;
                }

                _viewPoint.IssueID = issueID;
                // Reuses the first viewport's ID so the update replaces that viewport's screenshot
                // instead of adding a viewport.
                _viewPoint.ID = _issue.Viewports[0].ID;

                var bytesToUpload = ssTexture.EncodeToJPG();

                try
                {
                    // The flow is: upload JPG bytes, get a URL, convert the ViewPoint to the hub's
                    // Viewport type by JSON round trip, then send the viewport update.
                    var ssURL = await HubGlobal.UploadScreenshotAndGetURL(issueID, bytesToUpload, "jpg");
                    _viewPoint.Screenshot = ssURL;
                    var viewPoint = HubGlobal.ConvertJSON<WelmeTor.Common.Hub.Viewport>(HubGlobal.SerializeJSON(_viewPoint));
                    var response = await HubGlobal.AppHubClient.UpdateIssueViewportScreenshot(HubGlobal.OrganizationID, HubGlobal.ProjectID, issueID, viewPoint);
                    // A non-empty ErrorMessage means the update failed. The user is told the issue
                    // exists but the screenshot did not upload, and the thumbnail and ssPath stay
                    // unchanged.
                    if (!string.IsNullOrEmpty(response.ErrorMessage))
                    {
                        Debug.LogWarning(string.Format("[HubClient] UpdateIssueViewportScreenshot Failed. StatusCode: {0}. Error: {1}", response.StatusCode, response.ErrorMessage));
                        DialogueController.LocalVRInstance.CallDialogue(string.Format("Issue #{0} is created but Screenshot upload failed.", _issue.Index));
                        return;
                    }

                    // On success the new URL is shown and stored in ssPath, so later teleports
                    // skip capturing.
                    GetThumbnail(ssURL);
                    ssPath = ssURL;

                }
                catch (Exception e)
                {
                    Debug.LogError("[Teleport] Unable to update screenshot. Error: " + e);
                    DialogueController.LocalVRInstance.CallDialogue(string.Format("Issue #{0} is created but Screenshot upload failed.", _issue.Index));
                }

            }, false, false, null, () =>
            {
                Debug.Log("Creating new SS for BIM360 issue is failed");
            }, -1);
        }

        /// <summary>
        /// type true maps value through the issue-type tables, false through the status tables.
        /// Text and tag background get the same color at 0.75 alpha.
        /// </summary>
        public void UpdateTag(Text text, GameObject image, string value, bool type)
        {
            Color color = Color.white;

            if (type)
            {
                text.text = HubColorManager.GetStringType(value);
                color = HubColorManager.GetColorType(value);
            }
            else
            {
                text.text = HubColorManager.GetStringStatus(value);
                color = HubColorManager.GetColorStatus(value);
            }

            text.color = new Color(color.r, color.g, color.b, 0.75f);
            image.GetComponent<Image>().color = new Color(color.r, color.g, color.b, 0.75f);
        }

        public void Delete()
        {
            // With no backend, the issue is removed locally with Remove; otherwise RemoveIssue is
            // used.
            if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
            {
                UGCManager.Instance.Remove(_guid);
                return;
            }
            UGCManager.Instance.RemoveIssue(_guid);
        }

        public void GoToHubIssue()
        {
            try
            {
                // Builds the issue's web page address for the current backend. Any other backend,
                // or an exception while building it, opens a fixed home page instead.
                switch (HubGlobal.BackendID)
                {
                    case HubGlobal.BackendType.BIM360:
                        Application.OpenURL($"https://docs.b360.autodesk.com/projects/{HubGlobal.ProjectID}/issues/{HubId}");
                        break;
                    case HubGlobal.BackendType.BIMTrack:
                        // This backend addresses issues by their display Index, not by HubId.
                        Application.OpenURL($"https://{HttpClientHub.Instance._backend.OrganizationName}.bimtrackapp.co/Projects/{HttpClientHub.Instance.ProjectID}/Issues/{_hubIssue.Index}");
                        break;
                    case HubGlobal.BackendType.Fulcrum:
                        Application.OpenURL($"https://field-hub.example/{HubGlobal.OrganizationID}/app/main/field/registers/details/2/{HubGlobal.FulcrumCorrespondenceID}?file={HubGlobal.FulcrumData.Name}&fileHistoryId={HubGlobal.FulcrumData.FileRefHistoryId}");
                        break;
                    case HubGlobal.BackendType.WelmeTor:
                        // The staging flag selects between two web app hosts.
                        string WebappURL = HttpClientHub.Instance.staging ? "https://staging-app.welmetor.com/hubs" : "https://app.welmetor.com/hubs";
                        Application.OpenURL(WebappURL + "/" + HttpClientHub.Instance.Organization + "/" + HttpClientHub.Instance.ProjectID + "/issues?issue=" + HubId);
                        break;
                    default:
                        Application.OpenURL("https://welmetor.com");
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("[GoToHubIssue] Error. {0}", e));
                Application.OpenURL("https://welmetor.com");
            }
        }

        /// <summary>
        /// Opens the comments view of the XR or keyboard UI, depending on which one holds this
        /// item.
        /// </summary>
        public void GoToComments()
        {
            if (UserUIRoot.IsXR(transform))
                UIDocsPage.VRVersion.ShowComments(this._hubIssue);
            else
                UIDocsPage.KBVersion.ShowComments(this._hubIssue);
        }

        /// <summary>
        /// Marks this issue as selected, opens the side panel and highlights its pin.
        /// </summary>
        public void GoToInfo()
        {
            User user = GetComponentInParent<User>();
            user.RxSelectedIssueId.Value = _hubIssue.ID;

            string Page = UserUIRoot.IsXR(transform) ? "VRUI" : "KBUI";

            ReactiveStruct.SetGlobalValue(Page, "ShowSidePanel", true);
            // The DetailPanelPage value is written only when it is not already "Info".
            if (ReactiveStruct.GetGlobalValue<string>(Page, "DetailPanelPage") != "Info")
            {
                ReactiveStruct.SetGlobalValue(Page, "DetailPanelPage", "Info");
            }

            UIIssuePin.HighlightPin(this._hubIssue);
        }

        /// <summary>
        /// Shows the action buttons while the pointer is over the item; Setup hides them again.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_buttonList != null)
            {
                _buttonList.SetActive(true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_buttonList != null)
            {
                _buttonList.SetActive(false);
            }
        }
    }
}
