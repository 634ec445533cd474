/*
 * Fills one list row for a user-generated comment or photo: thumbnail, author, date, note text and
 * an optional coloured issue tag. Each Setup overload fills the row once through InternalSetup and
 * then subscribes to UGCManager's change and remove streams for its type; both filter on Guid,
 * which InternalSetup sets. A change refills the row, and a removal hides it and stops listening
 * for changes. The stored position and rotation are used later by Teleport to move the local user,
 * and the hover handlers show or hide the row's buttons.
 */
using System;
using System.IO;
using WelmeTor.UGC;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WelmeTor.Viewer;

using Comment = WelmeTor.UGC.Comment;
using BaseProperties = WelmeTor.UGC.BaseProperties;


namespace WelmeTor.UnityApp.UI
{
    public class UIDocItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public string Guid;
        [SerializeField] UnityEngine.UI.Image _thumbnail;
        [SerializeField] UnityEngine.UI.Text _author;
        [SerializeField] UnityEngine.UI.Text _commentText;
        [SerializeField] UnityEngine.UI.Text _objectId;
        [SerializeField] UnityEngine.UI.Text _issueText;
        [SerializeField] UnityEngine.UI.Text _dateTime;
        [SerializeField] GameObject _buttonList;
        [SerializeField] GameObject _issueTag;
        /// <summary>
        /// Kept from the last InternalSetup call; no member shown reads it back.
        /// </summary>
        Comment _comment;
        Photo _photo;
        /// <summary>
        /// World position with UGCManager's offset already added; Teleport subtracts
        /// BIMManager.SceneOffSet from it before moving the user.
        /// </summary>
        Vector3 _location;
        Quaternion _orientation;
        public GameObject _deleteButton;
        public RectTransform _teleportButton;
        public void Setup(BaseProperties baseProperties, Comment comment)
        {
            // The offset is added straight into the passed comment, so the caller's object is
            // changed too.
            if (UGCManager.CheckRequireOffset(comment.props))
            {
                comment.sx += UGCManager.GetOffset.x;
                comment.sy += UGCManager.GetOffset.y;
                comment.sz += UGCManager.GetOffset.z;
            }
            InternalSetup(baseProperties, comment);

            // AddTo(this) ties each subscription to this component's lifetime; updateSub is kept
            // so the remove handler can stop refresh calls for a row that is gone.
            var updateSub = UGCManager.Instance.GetChangesStream<Comment>()
                .Subscribe(a =>
                {
                    if (a.Key._id == Guid)
                        InternalSetup(a.Key, a.Value);
                }).AddTo(this);

            UGCManager.Instance.GetRemoveStream<Comment>()
                .Subscribe(a =>
                {
                    if (a.Key._id == Guid)
                    {
                        gameObject.SetActive(false);
                        updateSub.Dispose();
                    }
                }).AddTo(this);
        }

        public void Setup(BaseProperties baseProperties, Photo photo)
        {
            InternalSetup(baseProperties, photo);

            var updateSub = UGCManager.Instance.GetChangesStream<Photo>()
                .Subscribe(a =>
                {
                    if(a.Key._id == Guid)
                        InternalSetup(a.Key, a.Value);
                }).AddTo(this);

            UGCManager.Instance.GetRemoveStream<Photo>()
                .Subscribe(a =>
                {
                    if(a.Key._id == Guid)
                    {
                        gameObject.SetActive(false);
                        updateSub.Dispose();
                    }
                }).AddTo(this);
        }

        void InternalSetup(BaseProperties baseProperties, Comment comment)
        {
            _location = new Vector3(comment.sx, comment.sy, comment.sz);
            // The rotation is read only when CameraRotX exists, and the Y, Z and W keys are
            // assumed to exist with it; the stored values are boxed doubles, unboxed before being
            // cast to float. Without the key, _orientation keeps its earlier value.
            if (comment.props.ContainsKey("CameraRotX"))
            {
                var x = comment.props["CameraRotX"];
                var y = comment.props["CameraRotY"];
                var z = comment.props["CameraRotZ"];
                var w = comment.props["CameraRotW"];
                _orientation = new Quaternion((float)(double)x, (float)(double)y, (float)(double)z, (float)(double)w);
            }
            _commentText.text = comment.Text;

            // An empty note hides the whole text container rather than showing a blank line.
            if (comment.Text == "")
            {
                _commentText.transform.parent.gameObject.SetActive(false);
            }

            // The author name comes in as a stream, and DistinctUntilChanged stops the label being
            // rewritten when the same name arrives again.
            SessionManager.Instance.GetRxNameFromUserId(baseProperties.uid)
                .DistinctUntilChanged()
                .Subscribe(a =>
                {
                    _author.text = a;
                }).AddTo(this);
            _dateTime.text = ParseDateTime(baseProperties.updateTime);

            if (comment.ElementId != null)
                _objectId.text = "Element Id: " + comment.ElementId;
            else
                _objectId.text = "Screenshot Taken at: " + _location.ToString();

            // The issue is stored as text and parsed back to IssueType; NIL hides the tag and
            // label, and any other value picks its colour from COLOR_CODE by the enum's integer
            // value, drawn at 0.75 alpha.
            if(comment.props.TryGetValue("Issue", out object str)) {
                IssueType issueType = (IssueType)Enum.Parse(typeof(IssueType), str.ToString());

                if(issueType != IssueType.NIL)
                {
                    _issueTag.SetActive(true);
                    Color c = HubColorManager.COLOR_CODE[(int)issueType];

                    if (_issueText != null)
                    {
                        _issueText.gameObject.SetActive(true);
                        _issueText.text = issueType.ToString();
                        _issueText.color = new Color(c.r, c.g, c.b, .75f);
                    }

                    _issueTag.GetComponent<Image>().color = new Color(c.r, c.g, c.b, .75f);

                } else
                {
                    _issueTag.SetActive(false);
                    if (_issueText != null)
                    {
                        _issueText.gameObject.SetActive(false);
                    }
                }
            }

            _comment = comment;
            GetThumbnail(comment.Screenshot);
            Guid = baseProperties._id;
            if (GlobalData.Options.IsStandalone)
            {
                _deleteButton.SetActive(false);
                _teleportButton.anchoredPosition3D = new Vector2(_teleportButton.anchoredPosition3D.x + 30, _teleportButton.anchoredPosition3D.y);
            }
        }
            

        void InternalSetup(BaseProperties baseProperties, Photo photo)
        {
            // Unlike comments, a photo always gets the offset added, and the row shows the raw uid
            // instead of a resolved name.
            _location = new Vector3(photo.x, photo.y, photo.z) + UGCManager.GetOffset;
            _orientation = new Quaternion(photo.rx, photo.ry, photo.rz, photo.rw);
            _author.text = baseProperties.uid;
            _objectId.transform.parent.gameObject.SetActive(false);
            _dateTime.text = ParseDateTime(baseProperties.updateTime);
            _issueTag.SetActive(false);
            if (_issueText != null)
            {
                _issueText.gameObject.SetActive(false);
            }
            Guid = baseProperties._id;
            GetThumbnail(photo.Screenshot);
            _commentText.text = "Screenshot Taken at: " + _location.ToString();
            if (GlobalData.Options.IsStandalone)
            {
                _deleteButton.SetActive(false);
                _teleportButton.anchoredPosition3D = new Vector2(_teleportButton.anchoredPosition3D.x + 30, _teleportButton.anchoredPosition3D.y);
            }
        }

        string ParseDateTime(DateTime time)
        {
            // Converts to local time and formats as day, short month, two-digit year and 24-hour
            // time.
            return time.ToLocalTime().ToString("d MMM yy HH:mm");
        }

        void GetThumbnail(string path)
        {
            if (GlobalData.Options.IsStandalone == false)
            {
                // Online, the thumbnail is fetched asynchronously and the image stays disabled
                // until the texture arrives; the sprite uses a bottom-left pivot and 100 pixels
                // per unit.
                HttpResourceManager.GetThumbnail(path)
                    .Subscribe(a =>
                    {
                        _thumbnail.sprite = Sprite.Create(a, new Rect(0.0f, 0.0f, a.width, a.height), new Vector2(0.0f, 0.0f), 100.0f);
                        _thumbnail.sprite.texture.wrapMode = TextureWrapMode.Clamp;
                        _thumbnail.enabled = true;
                    });
            }
            else
            {
                // Offline, the first nine characters are dropped and the rest is appended to the
                // folder plus "/session", so "abcdefghi/shot.png" becomes FolderName +
                // "/session/shot.png"; the file is read synchronously on this call.
                string screenshotName = path.Remove(0, 9);
                string localPath = GlobalData.Options.FolderName + "/session" + screenshotName;

                byte[] fileData = File.ReadAllBytes(localPath);

                Texture2D tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
                tex.LoadImage(fileData); //..this will auto-resize the texture dimensions.
                tex.name = Path.GetFileNameWithoutExtension(localPath);

                _thumbnail.sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), 
                    new Vector2(0.0f, 0.0f), 100.0f);
                _thumbnail.sprite.texture.wrapMode = TextureWrapMode.Clamp;
                _thumbnail.enabled = true;
            }
        }

        public void Teleport()
        {
            // Acts only for a row in the local user's own UI; the viewing state is switched off
            // before moving.
            if (!UserUIRoot.IsMine(transform))
                return;
            var user = GetComponentInParent<User>();
            user.ChangeViewState(false);

            if (UserUIRoot.IsXR(transform))
            {
                // In XR the stored point is treated as a head position and turned into a rig
                // position before teleporting.
                User.LocalInstance.TeleportXRTo(User.LocalInstance.XRRig.GetPosFromHeadPos(_location - BIMManager.SceneOffSet));
                User.LocalInstance.RotateXRTo(_orientation);
            }
            else
            {
                user.SetKBCameraRot(_orientation, true);
                user.SetKBCameraPos(_location - BIMManager.SceneOffSet, true);
            }
        }

        public void Delete()
        {
            // The row is not hidden here; it hides when UGCManager publishes the removal on the
            // stream subscribed to in Setup.
            UGCManager.Instance.Remove(Guid);
        }

        public void OnPointerEnter (PointerEventData eventData)
        {
            // The action buttons show only while the pointer is over the row.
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
