/*
 * Shows a single comment as a marker on the minimap. SetupComment fills the marker from a Comment,
 * turning stored coordinates into scene space by subtracting BIMManager.SceneOffSet and reducing
 * the author's name to at most two initials. Hovering shows the comment text as a tooltip and sets
 * the parent UIMinimap's HoverChild flag. Clicking moves the local view to where the comment's
 * photo was taken. SetupComment must run before any pointer event or OnDisable, because it is
 * where _minimap is found.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using WelmeTor.UGC;


namespace WelmeTor.UnityApp.UI {
    public class UIMinimapCommentRep : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {

        [SerializeField] private string _commentContent;
        [SerializeField] private string _userName;
        [SerializeField] private Text _userNameText;
        [SerializeField] private Image _icon;
        [SerializeField] private string _issueType;
        [SerializeField] private Vector3 _commentPos;
        public Vector3 CommentPos {
            get { return _commentPos; }
        }
        [SerializeField] bool _hover = false;
        bool _isXR = false;
        private UIMinimap _minimap;


        private Vector3 _commentPhotoPos;
        private Quaternion _commentPhotoRot;

        /// <summary>
        /// Clears the hover state if the marker is disabled mid-hover, so the tooltip and
        /// HoverChild are not left set.
        /// </summary>
        private void OnDisable() {
            if (_hover) {
                GeneralTooltip.HideCurrentToolTip();
                _hover = false;
                _minimap.HoverChild = false;
            }
        }

        public void SetupComment(string uid, Comment comment) {
            _minimap = GetComponentInParent<UIMinimap>();
            _isXR = UserUIRoot.IsXR(transform);
            _commentContent = comment.Text;
            if (!string.IsNullOrEmpty(uid)) {
                // The name arrives asynchronously, and the subscription is tied to this object's
                // lifetime; without a uid the initials come from "User".
                SessionManager.Instance.GetRxNameFromUserId(uid).Subscribe(a => ParseName(a)).AddTo(this);
            } else {
                ParseName("User");
            }
            if (comment.props.ContainsKey("Issue")) {
                _issueType = comment.props["Issue"].ToString();
                _icon.color = HubColorManager.GetColorType(comment.props["Issue"].ToString());
            }
            _commentPhotoPos = new Vector3(comment.sx, comment.sy, comment.sz) - BIMManager.SceneOffSet;
            // Rotation is read only when CameraRotX exists, and then all four components are
            // parsed as doubles; otherwise the field keeps its default value.
            if (comment.props.ContainsKey("CameraRotX")) {
                double valx = double.Parse(comment.props["CameraRotX"].ToString());
                double valy = double.Parse(comment.props["CameraRotY"].ToString());
                double valz = double.Parse(comment.props["CameraRotZ"].ToString());
                double valw = double.Parse(comment.props["CameraRotW"].ToString());
                _commentPhotoRot = new Quaternion((float)valx, (float)valy, (float)valz, (float)valw);
            }
            // x, y and z are read through .Value, so they must be set.
            _commentPos = new Vector3(comment.x.Value, comment.y.Value, comment.z.Value) - BIMManager.SceneOffSet;
        }
        /// <summary>
        /// Takes the first letter of at most two non-empty space-separated words, upper-cased:
        /// "alpha beta gamma" gives "AB", "User" gives "U", and double spaces are skipped.
        /// </summary>
        private void ParseName(string name) {
            _userName = name;
            string acr = "";
            int loopbreak = 0;
            foreach (string item in _userName.ToUpper().Split(' ')) {
                if (!string.IsNullOrEmpty(item)) {
                    loopbreak++;
                    acr += item[0];
                    if (loopbreak == 2)
                        break;
                }
            }
            _userNameText.text = acr;
        }
        public void OnPointerEnter(PointerEventData eventData) {
            // XR users get the tooltip at the pointer's world hit point, and desktop users at the
            // mouse position.
            GeneralTooltip.SpawnToolTip((_isXR) ? (UserUIRoot.GetPointer(transform)).XRPreciseUIWorldPointAsPerFrame : Input.mousePosition, _commentContent, transform);
            _hover = true;
            _minimap.HoverChild = true;

        }


        public void OnPointerExit(PointerEventData eventData) {
            GeneralTooltip.HideCurrentToolTip();
            _hover = false;
            _minimap.HoverChild = false;
        }
        public void OnPointerClick(PointerEventData eventData) {
            // Only the owner's own UI reacts to clicks.
            if (!UserUIRoot.IsMine(transform))
                return;
            User parentUser = GetComponentInParent<User>();
            // In XR the local user is teleported so the head lands at the photo position; on
            // desktop the parent User's keyboard camera takes the stored rotation first and then
            // the position.
            if (UserUIRoot.IsXR(transform)) {
                User.LocalInstance.TeleportXRTo(User.LocalInstance.XRRig.GetPosFromHeadPos(_commentPhotoPos));
            } else {
                parentUser.SetKBCameraRot(_commentPhotoRot);
                parentUser.SetKBCameraPos(_commentPhotoPos);

            }
        }
    }
}
