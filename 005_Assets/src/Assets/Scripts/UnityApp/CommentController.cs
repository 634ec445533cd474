/*
 * Draws a 3D comment tag: an anchor at a surface point, a line out along the normal and then up or
 * down, and a text panel with a background sized to the text plus an optional coloured issue
 * strip. InitLocal positions the tag through RepositionTag and fills in the text with a bold
 * author name. While the component is enabled, MyPreRender runs before each camera render and lays
 * out the text, background, issue indicator and collider from the stored line points. Update
 * refreshes the issue colour and hides the tag while the local user is in the welcome room.
 */
using UnityEngine;
using UnityEngine.UI;
using static WelmeTor.UnityApp.UserGenerateContent;
using UniRx;
using System;
using TMPro;

namespace WelmeTor.UnityApp
{
    public class CommentController : MonoBehaviour, HoverAndSelectionStyle
    {
        [SerializeField] public GameObject CommentText;
        [SerializeField] public GameObject CommentAnchor;
        [SerializeField] public GameObject CommentLine;
        [SerializeField] public GameObject Collider;
        [SerializeField] public GameObject Background;
        [SerializeField] public GameObject IssueIndicator;

        /// <summary>
        /// "None" means no issue; any other value shows the issue indicator in the colour
        /// HubColorManager returns for it.
        /// </summary>
        public string currentIssue = "None";
        /// <summary>
        /// Cleared by SetActive(false), so the per-frame issue refresh doesn't bring the indicator
        /// back while the comment is hidden.
        /// </summary>
        bool issueShow = true;

        /// <summary>
        /// Line points set by RepositionTag: the anchor, the end of the normal segment, and the
        /// text attach point. The field is null until then, which makes MyPreRender do nothing.
        /// </summary>
        private Vector3[] _pos;

        public int LinkedElement = -1;
        public Vector3 PosNormal;
        public Color TextColor;
        public string OriginalText;
        private static float defaultTextOpacity = 0.7f;
        private static float defaultBackgroundOpacity = 0.8f;
        private static Color panelColor = new Color(0.101960786f, 0.101960786f, 0.101960786f, 1f);

        /// <summary>
        /// True while the comment is hidden because the local user is in the welcome room.
        /// </summary>
        bool roomActiveBool = false;
        
        string _userName;

        private bool _isPreview;

        private void Awake()
        {
            _isPreview = GetComponent<CommentControllerPreview>() != null;
        }

        public void InitLocal(string text, int elementId, Vector3 destination, Vector3 normal, string userName = null)
        {
            LinkedElement = elementId;
            RepositionTag(destination, normal);
            string displayText = text;

            // Only the text before the first '@' is kept for the name lookup; names without '@',
            // and null, pass through unchanged.
            _userName = userName != null && userName.Contains("@") ? userName.Split(char.Parse("@"))[0] : userName;

            // this subscriber has name updates while keeping null names as blank
            SessionManager.Instance.GetRxNameFromUserId(_userName)
                .DistinctUntilChanged()
                .Subscribe((x) => {
                    // Produces the bold name followed by ":" and the comment on a new line, or
                    // just the bold-tagged name when the comment is empty.
                    displayText = "<b>" + x + (!string.IsNullOrEmpty(text) ? ":</b>\n" + text : "");
                    UpdateText(displayText, Color.white);
                }).AddTo(this);

            // this is the default intitiation display text before an update comes in
            if (!string.IsNullOrEmpty(_userName))
            {
                // Shows the current name right away, before any update arrives; when there is no
                // user name, the bare comment text is shown.
                displayText = "<b>" + SessionManager.Instance.GetRxNameFromUserId(_userName).Value
                    + (!string.IsNullOrEmpty(text) ? ":</b>\n" + text : "");
            }

            UpdateText(displayText, Color.white);
            // OriginalText keeps the bare comment, without the name markup.
            OriginalText = text;
        }

        private void setColors(Color text, Color bg)
        {
            foreach (var renderer in CommentText.GetComponentsInChildren<MeshRenderer>())
            {
                renderer.material.SetColor("_FaceColor", text);
            }
            CommentAnchor.GetComponent<MeshRenderer>().material.SetColor("_Color", bg);
            CommentLine.GetComponent<LineRenderer>().material.SetColor("_Color", bg);
            Background.GetComponent<MeshRenderer>().material.SetColor("_Color", bg);
        }

        public void SetIssueTag(string _issue)
        {
            currentIssue = _issue;
        }

        void HoverAndSelectionStyle.SetHoverIntensity(float value, bool hovering, bool hoverStart, bool hoverEnd, Vector3 point)
        {
            // A value of 0 gives white text at 0.7 alpha on a panel at 0.8 alpha; 1 gives the
            // orange text on a panel at 0.95 alpha. The lerps are unclamped, so values outside
            // 0..1 extrapolate.
            var text = Color.LerpUnclamped(RenderTools.ReplaceAlpha(Color.white, defaultTextOpacity), RenderTools.WelmeTorOrange, value);
            var bg = RenderTools.ReplaceAlpha(panelColor, Mathf.LerpUnclamped(defaultBackgroundOpacity, 0.95f, value));
            setColors(text, bg);
        }

        void HoverAndSelectionStyle.SetSelectedState(bool isSelected)
        {
            var text = RenderTools.ReplaceAlpha(Color.white, defaultTextOpacity);
            var bg = RenderTools.ReplaceAlpha(panelColor, defaultBackgroundOpacity);
            if (isSelected)
            {
                // When selected, the text turns orange on a background halfway between orange and
                // the resting panel colour.
                setColors(RenderTools.WelmeTorOrange, Color.Lerp(RenderTools.WelmeTorOrange, bg, 0.5f));
            }
            else
            {
                setColors(text, bg);
            }
        }

        public void SetActive(bool active)
        {
            // Background and IssueIndicator are toggled as well, so they must be assigned whenever
            // the first three are.
            if (CommentText && CommentAnchor && CommentLine)
            { 
                CommentText.SetActive(active);
                CommentAnchor.SetActive(active);
                CommentLine.SetActive(active);
                Background.SetActive(active);
                IssueIndicator.SetActive(active);
                issueShow = active;
            }
        }

        void OnEnable()
        {
            // Layout is redone just before each camera render while enabled; removing the handler
            // in OnDisable stops calls to a disabled tag.
            CameraPreCull.onPreRender += MyPreRender;
        }

        void OnDisable()
        {
            CameraPreCull.onPreRender -= MyPreRender;
        }

        void MyPreRender()
        {
            // There is nothing to lay out before RepositionTag has set _pos, or while the text is
            // hidden.
            if (_pos == null || !CommentText.activeSelf) return;

            var textBounds = CommentText.GetComponent<TextMeshPro>().textBounds;
            var TextRect = CommentText.GetComponent<RectTransform>();

            // The panel width is the text's horizontal extent clamped to 0.6..1: bounds 0.4 wide
            // give 0.6, and bounds 1.5 wide give 1.
            float tagWidth = Mathf.Clamp(Mathf.Sqrt(textBounds.size.x * textBounds.size.x + textBounds.size.z * textBounds.size.z), 0.6f, 1f);
            // Half the gap between the text rect's scaled width and the panel width; for example,
            // a rect 1.2 wide and a panel 0.8 wide shift the text 0.2 to the left.
            float shiftX = (Mathf.Abs(TextRect.sizeDelta.x * TextRect.localScale.x) - tagWidth) / 2f;
            // The text takes the background's yaw and roll but keeps its own pitch, and sits 0.05
            // in front along its forward axis.
            CommentText.transform.eulerAngles = new Vector3(CommentText.transform.eulerAngles.x, Background.transform.eulerAngles.y, Background.transform.eulerAngles.z);
            CommentText.transform.localPosition = _pos[2] - CommentText.transform.right * shiftX + CommentText.transform.forward.normalized * 0.05f;
            // The background height is the text height plus 0.035, but never less than the rect's
            // scaled height.
            Background.transform.localScale = new Vector3(tagWidth, Mathf.Clamp(textBounds.size.y + 0.035f, Mathf.Abs(TextRect.sizeDelta.y * TextRect.localScale.y), Mathf.Infinity), -Mathf.Abs(tagWidth));
            // The panel goes above the attach point when the text pivot is at the bottom (an
            // upward tag) and below it otherwise, offset by its half-height plus 0.05.
            Background.transform.localPosition = _pos[2]
                + (Background.GetComponent<Renderer>().bounds.extents.y + 0.05f)
                * Vector3.up
                * (CommentText.GetComponent<RectTransform>().pivot.y == 0 ? 1 : -1);
            
            // Adds 0.1 of padding in width and height after positioning, so the offset above used
            // the unpadded size.
            Background.transform.localScale += new Vector3(0.1f,0.1f,0f);
         
            // Nudges the text 0.0675 in the same direction as the panel.
            CommentText.transform.localPosition += 0.0675f * Vector3.up * (CommentText.GetComponent<RectTransform>().pivot.y == 0 ? 1 : -1);

            IssueIndicator.transform.eulerAngles = new Vector3(CommentText.transform.eulerAngles.x, Background.transform.eulerAngles.y, Background.transform.eulerAngles.z);
            // The indicator sits 0.05 in front, just above the text's half-height, and right of
            // centre by a third of the panel width less 0.03. Its width is the panel width divided
            // by 2.5.
            IssueIndicator.transform.localPosition = Background.transform.localPosition 
                + CommentText.transform.forward.normalized * 0.05f 
                + CommentText.transform.up * (textBounds.size.y / 2f + 0.0175f)
                + CommentText.transform.right * (tagWidth / 3f - 0.03f);
            IssueIndicator.transform.localScale = new Vector3(tagWidth/2.5f, 0.035f, -Mathf.Abs(tagWidth));

            // issueShow keeps the indicator off while the whole comment is hidden, even when an
            // issue is set.
            if(currentIssue != "None")
            {
                IssueIndicator.GetComponent<MeshRenderer>().material.SetColor("_Color", HubColorManager.GetColorType(currentIssue));

                if(issueShow)
                    IssueIndicator.SetActive(true);
            }
            else
                IssueIndicator.SetActive(false);

            if (Collider == null)
                return;
            // The collider spans the panel width and half the text height (at least half the rect
            // height), then grows by 20% and is centred on the panel.
            Collider.transform.localScale = new Vector3(tagWidth, Mathf.Clamp(textBounds.size.y, Mathf.Abs(TextRect.sizeDelta.y * TextRect.localScale.y), Mathf.Infinity)/2f, tagWidth);
            Collider.transform.localScale *= 1.2f;
            Collider.transform.localPosition = Background.transform.localPosition;
        }

        public void RepositionTag(Vector3 destination, Vector3 normal)
        {
            transform.position = destination;
            PosNormal = normal;
            float _scaleMultiplier = 7f;
            // _scaleMultiplier is fixed at 7, so every ratio below is 1: the anchor scale is 0.1,
            // the line width is 0.018, and the clamps return 1.
            CommentAnchor.transform.localScale = Vector3.one * 0.1f * _scaleMultiplier / 7f;
            CommentLine.GetComponent<LineRenderer>().widthMultiplier = 0.018f * _scaleMultiplier/7f;

            var norm = normal.normalized;
            var pos = new Vector3[3];
            pos[0] = CommentAnchor.transform.localPosition;
            // With a unit normal (0,1,0), pos[1] is 0.5 above the anchor and pos[2] another 0.25
            // up; with (0,-1,0), both steps go down. A horizontal normal has y 0, and
            // Mathf.Sign(0) is 1, so its tag steps upward.
            pos[1] = pos[0] + normal / 2f * Mathf.Clamp(_scaleMultiplier / 7f, 1f, 3f);
            pos[2] = pos[1] + Vector3.up * Mathf.Sign(norm.y) * (normal / 4f).magnitude * Mathf.Clamp(_scaleMultiplier / 7f, 1f, 3f);
            _pos = pos;
            CommentLine.GetComponent<LineRenderer>().useWorldSpace = false;
            CommentLine.GetComponent<LineRenderer>().SetPositions(pos);
            CommentText.transform.localPosition = pos[2];

            // Tags whose last segment rises more than 0.05 get a bottom pivot and bottom-left
            // alignment, so the text grows upward; all others hang from the top.
            bool orderBelow = (pos[2] - pos[1]).y > 0.05f;
            CommentText.GetComponent<RectTransform>().pivot = new Vector2(0.5f, orderBelow ? 0 : 1);
            CommentText.GetComponent<TextMeshPro>().alignment = orderBelow ? TextAlignmentOptions.BottomLeft : TextAlignmentOptions.TopLeft;
        }

        public string Text()
        {
            return CommentText.GetComponent<TextMeshPro>().text;
        }

        public void UpdateText(string text)
        {
            // A null text keeps the current text but still redoes the layout at once, rather than
            // waiting for the next render.
            if(CommentText == null) { return; }
            if (text != null)
                CommentText.GetComponent<TextMeshPro>().text = text;

            MyPreRender();
        }

        public void UpdateText(string text, Color color)
        {
            if (CommentText == null) { return; }

            UpdateText(text);

            // TextColor records the last colour set here; hover and selection tint the face colour
            // through the materials without changing it.
            TextColor = color;
            CommentText.GetComponent<TextMeshPro>().color = color;
        }

        // Update is called once per frame
        void Update()
        {
            // Update hub color tags
            if (currentIssue != "None")
            {
                IssueIndicator.GetComponent<MeshRenderer>().material.SetColor("_Color", HubColorManager.GetColorType(currentIssue));
                if (issueShow)
                    IssueIndicator.SetActive(true);
            }
            else
                IssueIndicator?.SetActive(false);

            // Only the welcome-room hiding below needs the local user; the issue refresh above
            // runs without it.
            if (User.LocalInstance == null) { return; }

            // Acts only on transitions into or out of the welcome room, so SetActive calls made
            // elsewhere aren't undone every frame.
            if (User.LocalInstance.InWelcomeRoom && !roomActiveBool)
            {
                SetActive(false);
                roomActiveBool = true;
            }
            else if (!User.LocalInstance.InWelcomeRoom && roomActiveBool)
            {
                SetActive(true);
                roomActiveBool = false;
            }
        }
    }
}
