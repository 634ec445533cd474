/*
 * Runs a single shared text-entry panel: a caller shows it with StartInput, subscribes to the
 * three events, and the panel reports edits, submits on Enter or AcceptInput, or cancels.
 * UpdateWordCount keeps the count label, the post button and the cached _text in step with the
 * field. The three events are cleared after every submit, cancel or Reset, so each input session
 * has to subscribe again. The startedUp flag set by StartInput makes EndInput and CancelInput
 * ignore calls until Update has run twice, so a close request in the frame that opened the panel
 * does nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UIFromCode;
using UnityEngine.SceneManagement;

namespace WelmeTor.UnityApp.UI
{
    public class InputFieldController : MonoBehaviour
    {
        public event Action<string> OnInputSubmit;
        public event Action<string> OnInputUpdated;
        public event Action OnInputCancel;

        public InputField InputField;
        public Text WordCount;
        public Button PostButton;
        public int MaxWordCount;

        /// <summary>
        /// Mirrors the last value passed to ToggleVisible.
        /// </summary>
        public bool Vis;
        public Animator animator;
        /// <summary>
        /// Last accepted text; it is set only by UpdateWordCount when the text is non-empty and
        /// within MaxWordCount, and AcceptInput reads it.
        /// </summary>
        string _text;
        public GameObject Blocker;
        public GameObject PanoramaToggle;
        UIFromCode.UIContext _panoramaCtx;
        public static InputFieldController Instance;
        /// <summary>
        /// True from StartInput until the second Update after it; while set, EndInput and
        /// CancelInput return at once.
        /// </summary>
        bool startedUp;
        int startedUpCounter;
        public GameObject cancelButton, postButton, dropdownButton;
        /// <summary>
        /// Extra objects added to the keyboard layer on the next ToggleVisible(true); ToggleVisible
        /// sets this to null after every call, so callers must set it again before each show.
        /// </summary>
        public GameObject[] RegisterObjects;

        public List<GameObject> inclusionList = new List<GameObject>();

        public void Awake()
        {
            // Instance is whichever controller woke last, and the panel starts hidden.
            Instance = this;
            ToggleVisible(false);
            _panoramaCtx = new UIContext(PanoramaToggle, true, true);
        }

        public void Start()
        {
            // In standalone mode the field becomes read-only, the post button is hidden, the
            // cancel button moves to x = -20 and the dropdown is disabled.
            if (GlobalData.Options.IsStandalone)
            {
                InputField.GetComponent<InputField>().readOnly = true;
                postButton.SetActive(false);
                cancelButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(-20, cancelButton.GetComponent<RectTransform>().anchoredPosition.y);
                dropdownButton.GetComponent<Button>().interactable = false;
            }
        }

        public void Update()
        {
            // The first Update after StartInput raises the counter from 0 to 1, and the second one
            // clears startedUp.
            if(startedUpCounter < 1)
            {
                startedUpCounter++;
            }
            else
            {
                startedUp = false;
            }
        }

        public void UpdateWordCount(string newString)
        {
            // Only CR and LF are trimmed, so text made only of spaces still counts as non-empty.
            if (newString.Trim(new char[] { '\r', '\n' }).Length == 0)
            {
                PostButton.interactable = false;
                WordCount.color = RenderTools.ReplaceAlpha(RenderTools.WelmeTorOrange, .8f);
                WordCount.text = "0 / 128";
            }
            else
            {
                WordCount.text = newString.Length + " / " + MaxWordCount;
                // Over the limit, the label shows the real length, for example "130 / 128", and
                // the field is cut back to its first 128 characters; _text and OnInputUpdated are
                // left alone in this branch.
                if (newString.Length > MaxWordCount)
                {
                    InputField.text = newString.Substring(0, 128);
                    WordCount.color = RenderTools.ReplaceAlpha(RenderTools.WelmeTorOrange, .8f);
                }
                else
                {
                    if (!PostButton.interactable)
                        PostButton.interactable = true;

                    WordCount.color = new Color(1, 1, 1, .117647058824f);

                    _text = newString;

                    if (OnInputUpdated != null)
                        OnInputUpdated(_text);
                }
            }
        }

        public void AcceptInput()
        {
            // The events are cleared only after submit and EndInput have run, so handlers cannot
            // stay subscribed into the next session.
            if (_text.Length <= MaxWordCount)
            {
                if (OnInputSubmit != null)
                    OnInputSubmit(_text);
                EndInput();
                InputField.text = null;
                OnInputSubmit = null;
                OnInputCancel = null;
                OnInputUpdated = null;
            }
        }

        public void ToggleVisible(bool visibility)
        {
            if (animator)
                animator.SetBool("On", visibility);
            // The CanvasGroup lookups are repeated after InputField.Select, so both flags hold
            // this call's visibility when the method ends.
            GetComponentInChildren<CanvasGroup>().blocksRaycasts = visibility;
            GetComponentInChildren<CanvasGroup>().interactable = visibility;
            if (Blocker)
                Blocker.SetActive(visibility);
            if (visibility && !GlobalData.Options.IsStandalone == true)
                InputField.Select();
            GetComponentInChildren<CanvasGroup>().blocksRaycasts = visibility;
            GetComponentInChildren<CanvasGroup>().interactable = visibility;

            if (visibility)
            {
                // While the panel is shown, this object is registered with CancelInput as its
                // callback, and the inclusion list and RegisterObjects are added to the same layer
                // with no callback.
                VRUIDropdownManager.NewKBLayerObj(gameObject, CancelInput);
                foreach (GameObject g in inclusionList)
                {
                    VRUIDropdownManager.AddKBLayerObj(g, null);
                }
                if (RegisterObjects != null)
                {
                    foreach (GameObject g in RegisterObjects)
                    {
                        VRUIDropdownManager.AddKBLayerObj(g, null);
                    }
                }
            }
            RegisterObjects = null;
            Vis = visibility;
            // onEndEdit is wired only while the panel is visible, and hiding removes every runtime
            // listener on it.
            if (visibility)
                InputField.onEndEdit.AddListener(CheckSubmit);
            else
                InputField.onEndEdit.RemoveAllListeners();
        }

        public void CheckSubmit(string data)
        {
            // onEndEdit also fires when the field loses focus, so submitting requires Return
            // pressed in this frame and an enabled post button.
            if (Input.GetKeyDown(KeyCode.Return) && PostButton.interactable)
            {
                AcceptInput();
            }
        }

        public void StartInput(bool showPanoToggle = false)
        {
            print("start input");
            TagInputController.KBVersionHub.currentTag = IssueType.None.ToString();
            // Sets the guard before ToggleVisible and resets the counter afterwards, so the
            // two-frame window starts from this call.
            startedUp = true;
            ToggleVisible(true);
            startedUpCounter = 0;
            DesktopUser.Instance.CurrentFocuses.Add(InputField.GetComponent<RectTransform>());
            if (PanoramaToggle != null)
            {
                // The panorama checkbox is rebuilt on each start and appears only when the caller
                // asks for it.
                _panoramaCtx.Clear();
                if (showPanoToggle)
                {
                    _panoramaCtx.Checkbox("Panorama", new UIBinding("KBUI/PanoramaScreenshot", null), null);
                }
            }
        }

        public void EndInput()
        {
            // Unity's overloaded equality makes this true once the component has been destroyed,
            // which stops a late callback from touching its fields.
            if (this == null)
                return;
            if (startedUp)
            {
                return;
            }
            ToggleVisible(false);
            DesktopUser.Instance.CurrentFocuses.Remove(InputField.GetComponent<RectTransform>());
        }

        public void ChangeText(string text)
        {
            InputField.text = text;
        }

        public void CancelInput()
        {
            // Returning early while startedUp is set also skips OnInputCancel and leaves the
            // events subscribed.
            if (this == null)
                return;
            if (startedUp)
            {
                return;
            }

            if (OnInputCancel != null)
                OnInputCancel();
            EndInput();
            InputField.text = null;
            OnInputSubmit = null;
            OnInputCancel = null;
            OnInputUpdated = null;
        }

        /// <summary>
        /// Clears the field and the events the same way as cancel, but raises no event; EndInput's
        /// startedUp guard still applies.
        /// </summary>
        public void Reset()
        {
            EndInput();
            InputField.text = null;
            OnInputSubmit = null;
            OnInputCancel = null;
            OnInputUpdated = null;
        }
    }
}
