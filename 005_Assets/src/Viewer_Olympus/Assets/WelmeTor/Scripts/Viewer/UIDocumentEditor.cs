/*
 * Runs a local user's screenshot annotation panel in keyboard or XR form. Awake removes copies
 * owned by remote users and stores the local one in KBVersion or VRVersion. StartAnnotate shows
 * the panel over a source texture, resets the PaintReader and returns a fresh stream. Submit takes
 * a new screenshot, and ApplyChange lays the painted pixels over it before emitting the image once
 * and completing; Cancel completes the stream with no image. In XR, dictation events fill the
 * comment field after StartVoiceRecognition.
 */
using Dissonance;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UIFromCode;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Windows.Speech;
using WelmeTor.BIM;
using WelmeTor.Integration.Unity;
using WelmeTor.Integration.Unity.CielaSpike;
using WelmeTor.Viewer;

namespace WelmeTor.UnityApp.UI
{
    public class UIDocumentEditor : MonoBehaviour
    {
        public InputField InputField;
        public Text WordCount;
        public Button PostButton;
        public int MaxWordCount;
        public bool Vis = false;
        public Animator animator;
        private string _text;
        public string CommentText;
        public GameObject Blocker;

        public GameObject PanoramaToggle;

        private UIContext _panoramaCtx;

        /// <summary>
        /// Set in Awake to the local keyboard or XR instance; methods compare this with them to
        /// choose focus and dropdown layer handling.
        /// </summary>
        public static UIDocumentEditor KBVersion;
        public static UIDocumentEditor VRVersion;

        /// <summary>
        /// StartAnnotate sets startedUp and zeroes the counter; the first Update raises the counter
        /// to 1 and the second clears the flag, so ClosePanel and Cancel do nothing until then and
        /// Reset inside StartAnnotate cannot hide the panel it just showed.
        /// </summary>
        private bool startedUp;
        private int startedUpCounter;

        public GameObject cancelButton;
        public GameObject postButton;

        public GameObject dropdownButton;

        public void Awake()
        {
            // Copies on remote users are destroyed, so only the local user's panel registers
            // itself below.
            if(!UserUIRoot.IsMine(this.transform))
            {
                Debug.Log("[VRC Canvas Annotation] Canvas annotation on remote user, destroy");
                Destroy(this.gameObject);
                return;
            }

            // The XR panel takes text by dictation, so typing is disabled and it opens on the
            // recording prompt; the keyboard panel opens on the input layer.
            if(UserUIRoot.IsXR(this.transform))
            {
                VRVersion = this;
                this.InputField.interactable = false;
                this.inputLayer.SetActive(false);
                this.startRecordingLayer.SetActive(true);
            }
            else
            {
                KBVersion = this;
                this.inputLayer.SetActive(true);
                this.startRecordingLayer.SetActive(false);
            }

            if (this.PanoramaToggle != null) {
                this._panoramaCtx = new UIContext(this.PanoramaToggle, true);
                // The panorama checkbox binds to a setting keyed per interface, VRUI or KBUI.
                this._panoramaCtx.Checkbox(
                    "Panorama",
                    new UIBinding((UserUIRoot.IsXR(this.transform) ? "VRUI" : "KBUI") + "/PanoramaScreenshot"),
                    null
                );
            }

            ToggleVisible(false);
        }

        public void Start()
        {
            // Standalone mode makes the panel view-only: posting is hidden, Cancel moves to x =
            // -20 in its place, and the dropdown is disabled.
            if (GlobalData.Options.IsStandalone)
            {
                this.InputField.GetComponent<InputField>().readOnly = true;
                this.postButton.SetActive(false);
                this.cancelButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(-20, this.cancelButton.GetComponent<RectTransform>().anchoredPosition.y);
                this.dropdownButton.GetComponent<Button>().interactable = false;
            }
            else if (UserUIRoot.IsXR(this.transform) && UserUIRoot.IsMine(this.transform) && WelmeTor.Viewer.SpeechRecognizer.Recognizer != null)
            {
                // Dictation handlers are attached only for the local XR panel; OnDestroy detaches
                // them under the same condition.
                print("voice recognize is initialized ");
                WelmeTor.Viewer.SpeechRecognizer.Recognizer.DictationResult += _recognizer_DictationResult;
                WelmeTor.Viewer.SpeechRecognizer.Recognizer.DictationError += _recognizer_DictationError;
                WelmeTor.Viewer.SpeechRecognizer.Recognizer.DictationHypothesis += _recognizer_DictationHypothesis;

            }
        }

        private void OnDestroy()
        {
            if (UserUIRoot.IsXR(this.transform) && UserUIRoot.IsMine(this.transform) && WelmeTor.Viewer.SpeechRecognizer.Recognizer != null)
            {
                WelmeTor.Viewer.SpeechRecognizer.Recognizer.DictationResult -= _recognizer_DictationResult;
                WelmeTor.Viewer.SpeechRecognizer.Recognizer.DictationError -= _recognizer_DictationError;
                WelmeTor.Viewer.SpeechRecognizer.Recognizer.DictationHypothesis -= _recognizer_DictationHypothesis;
            }
        }

        public void StartVoiceRecognition()
        {
            // With no network, a three-second dialog is shown and dictation does not start.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                DialogueController.LocalVRInstance.CallDialogue("Speech recognizer is not available due to the lack of Internet connection.", 3f);
                return;
            }
            // _voiceReg lets the dictation handlers write into the field; showing the XR panel or
            // ResetInputs clears it again.
            _voiceReg = true;
            this.inputLayer.SetActive(true);
            this.startRecordingLayer.SetActive(false);
            try 
            { 
                Debug.Log(WelmeTor.Viewer.SpeechRecognizer.Recognizer.Status);
                // A running recognizer is stopped first so Start begins a fresh session; any
                // exception, including one from a missing recognizer, shows the setup dialog
                // instead.
                if (WelmeTor.Viewer.SpeechRecognizer.Recognizer.Status == SpeechSystemStatus.Running)
                {
                    WelmeTor.Viewer.SpeechRecognizer.Recognizer.Stop();
                }
                WelmeTor.Viewer.SpeechRecognizer.Recognizer.Start();
            } 
            catch (System.Exception e) 
            {
                DialogueController.LocalVRInstance.CallDialogue("Speech recognizer is not set up on your computer system.", 3f);
                Debug.LogWarning(e.Message);
            }
        }

        /// <summary>
        /// Interim text is shown in yellow and kept in _text; the final result replaces it in
        /// white.
        /// </summary>
        private void _recognizer_DictationHypothesis(string text)
        {
            if (_voiceReg)
            {
                this.InputField.text = text;
                this.InputField.transform.Find("Text").GetComponent<Text>().color = new Color(1, 1, 0);
                _text = text;
            }
        }

        private void _recognizer_DictationError(string error, int hresult)
        {
            print("manager q " + error);
            Debug.Log(error);
            DialogueController.LocalVRInstance.CallDialogue("Speech recognizer is not available, please check your Windows settings", 5f);
        }

        private void _recognizer_DictationResult(string text, ConfidenceLevel confidence)
        {
            print("manager r " + text);
            if (_voiceReg)
            {
                this.InputField.text = text;
                this.InputField.transform.Find("Text").GetComponent<Text>().color = new Color(1, 1, 1);
                _text = text;
            }
        }

        public void Update()
        {
            if (this.startedUpCounter < 1)
            {
                this.startedUpCounter ++;
            } else
            {
                this.startedUp = false;
            }

            // Name, colour and time are refreshed every frame from the local user; the colour
            // index comes from parsing userColor as a UserColor name and casting it to int.
            this.nameText.text = User.LocalInstance.RxUserName.Value;
            this.nameText.color = User.COLOR_CODE[(int)Enum.Parse(typeof(UserColor), User.LocalInstance.userColor.Value)];
            this.dateText.text = ParseDateTime(DateTime.Now);
        }

        public void UpdateWordCount(string newString)
        {
            // After Submit, CommentText keeps the posted text until StartAnnotate clears
            // submitted.
            if (!this.submitted)
            {
                this.CommentText = newString;
            }
            newString.Trim(new char[] { '\r', '\n' });
            // The counter shows characters, not words: with MaxWordCount 128 and 40 characters
            // typed it reads 40 / 128.
            WordCount.text = newString.Length + " / " + MaxWordCount;
            // Over the limit the field is cut, the count turns orange and _text keeps its previous
            // value; within it, posting is enabled and the count fades to a faint white.
            if (newString.Length > MaxWordCount)
            {
                InputField.text = newString.Substring(0, 128);
                WordCount.color = RenderTools.ReplaceAlpha(RenderTools.WelmeTorOrange, 0.8f);
            }
            else
            {
                if (!PostButton.interactable)
                {
                    PostButton.interactable = true;
                }
                WordCount.color = new Color(1, 1, 1, 30.0f / 255);
                _text = newString;
            }
        }

        public void CheckSubmit(string data)
        {
            // Attached to onEndEdit while visible; ending an edit posts only if Return was pressed
            // that frame and posting is enabled, so clicking away just ends the edit.
            if (Input.GetKeyDown(KeyCode.Return) && PostButton.interactable)
            {
                Submit();
            }
        }

        public void Submit()
        {
            // Set first so UpdateWordCount stops copying field text into CommentText and the
            // posted comment survives the field being cleared.
            submitted = true;
            ClosePanel();
            InputField.text = null;
            Debug.Log("[VRC Screenshot Annotation] Annotation completed");

            VRUIDropdownManager.ClearTopKBDropDownInfo();
            if(this == KBVersion)
            {
                DesktopUser.Instance.CurrentFocuses.Remove(this.InputField.GetComponent<RectTransform>());
                DesktopUser.Instance.CurrentFocuses.Remove(this.GetComponent<RectTransform>());
            }

            // The composite uses a fresh screenshot taken now, not the Source given to
            // StartAnnotate; ApplyChange gets the paint pixels, the screenshot pixels, then the
            // screenshot's height and width and the paint target's height and width.
            this.currentTexture = ScreenshotTaker.Instance.TakeNewScreenShot(UserUIRoot.IsXR(transform));
            this.currentTexture.Apply();
            if(this.CurrentEditStream != null)
            {
                this.StartCoroutineAsync(this.ApplyChange(reader.PaintTarget.GetPixels(), this.currentTexture.GetPixels(), this.currentTexture.height, this.currentTexture.width, this.reader.PaintTarget.height, this.reader.PaintTarget.width));
            }
            // Dictation stops after posting; failures, such as no recognizer, are only logged.
            try
            {
                WelmeTor.Viewer.SpeechRecognizer.Recognizer.Stop();
            } catch(System.Exception e)
            {
                Debug.LogWarning(e.Message);
            }
        }

        public void ClosePanel()
        {
            print("end in put");
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // callbacks arriving after destruction return here.
            if (this == null)
            {
                return;
            }
            if (startedUp) return;
            ToggleVisible(false);
            if (this == KBVersion)
            {
                DesktopUser.Instance.CurrentFocuses.Remove(this.InputField.GetComponent<RectTransform>());
                DesktopUser.Instance.CurrentFocuses.Remove(this.GetComponent<RectTransform>());
            }
        }

        public List<GameObject> inclusionList = new List<GameObject>();
        public void ToggleVisible(bool visibility)
        {
            this.Vis = visibility;
            // When shown, the keyboard panel opens a new dropdown layer with Cancel as its
            // callback, then adds inclusionList and RegisterObjects to that layer.
            if(KBVersion == this)
            {
                if(Blocker)
                {
                    Blocker.SetActive(this.Vis);
                }
                this._canvasGroup.blocksRaycasts = this.Vis;
                this._canvasGroup.interactable = this.Vis;
                this._canvasGroup.alpha = this.Vis ? 1 : 0; //if canvas alpha off, it wont recognize rays
                if (visibility)
                {
                    VRUIDropdownManager.NewKBLayerObj(this.gameObject, Cancel);
                    foreach(GameObject g in this.inclusionList)
                    {
                        VRUIDropdownManager.AddKBLayerObj(g, null);
                    }
                    if(this.RegisterObjects != null)
                    {
                        foreach(GameObject g in this.RegisterObjects)
                        {
                            VRUIDropdownManager.AddKBLayerObj(g, null);
                        }
                    }
                }
            }
            if(VRVersion == this)
            {
                this._canvasGroup.alpha = visibility ? 1 : 0;
                this._canvasGroup.blocksRaycasts = visibility;
                this._canvasGroup.interactable = visibility;
                if (visibility)
                {
                    _voiceReg = false;
                    // The XR panel's parent is placed one unit along the gaze from the eye and
                    // turned to face along it, and the panel returns to the recording prompt.
                    this.transform.parent.position = User.LocalInstance.XRRig.Eye.position + User.LocalInstance.XRRig.Eye.forward;
                    this.transform.parent.LookAt(this.transform.parent.position + User.LocalInstance.XRRig.Eye.forward);
                    this.inputLayer.SetActive(false);
                    this.startRecordingLayer.SetActive(true);
                }
                if (visibility)
                {
                    VRUIDropdownManager.NewVRLayerObj(this.gameObject, Cancel);
                    foreach (GameObject g in this.inclusionList)
                    {
                        VRUIDropdownManager.AddVRLayerObj(g, null);
                    }
                    if (this.RegisterObjects != null)
                    {
                        foreach (GameObject g in this.RegisterObjects)
                        {
                            VRUIDropdownManager.AddVRLayerObj(g, null);
                        }
                    }
                }
            }
            this.AnnotateTarget.enabled = Vis;
            // RegisterObjects serves one showing only; it must be set again before the next show
            // to join the layer.
            this.RegisterObjects = null;
            // CheckSubmit is attached on show; hiding removes every onEndEdit listener, including
            // any added elsewhere.
            if (Vis)
            { 
                this.InputField.onEndEdit.AddListener(this.CheckSubmit);
            }
            else
            {
                this.InputField.onEndEdit.RemoveAllListeners();
            }
        }

        public void Cancel()
        {
            if (this == null)
            {
                return;
            }
            if (startedUp) return;
            print("[UIdoceditor]cancel");
            // Only a visible panel cancels: the stream completes with no image, onCancel runs once
            // and is cleared, then the panel closes and the field empties.
            if (Vis)
            {
                this.CurrentEditStream.OnCompleted();
                this.CurrentEditStream.Dispose();
                if(this._cancelAction != null)
                {
                    this._cancelAction();
                    this._cancelAction = null;
                }
                ClosePanel();
                InputField.text = null;
            }
        }

        public void Reset()
        {
            print("[UIdoceditor]reset");
            this.ResetInputs();
            ClosePanel();
            InputField.text = null;
        }

        public void ResetInputs()
        {
            print("[UIdoceditor]resetinput");
            // SetupReader resets the paint layer, so reader must already be set, as StartAnnotate
            // does before calling Reset.
            reader.SetupReader();
            if (UserUIRoot.IsXR(this.transform))
            {
                this.inputLayer.SetActive(false);
                this.startRecordingLayer.SetActive(true);
                _voiceReg = false;
            }
        }

        public UnityEngine.UI.Image AnnotateTarget;
        private Texture2D currentTexture;
        public CanvasGroup _canvasGroup;
        /// <summary>
        /// Created per StartAnnotate and disposed after one image or a cancel, so each annotation
        /// has its own stream.
        /// </summary>
        private Subject<Texture2D> CurrentEditStream;
        private PaintReader reader;
        private Action _cancelAction;

        public IObservable<Texture2D> StartAnnotate(Texture2D Source, Action onCancel = null)
        {
            // startedUp is raised before ToggleVisible and Reset, whose ClosePanel call then
            // returns early instead of hiding the panel.
            this.submitted = false;
            (UserUIRoot.IsXR(this.transform) ? TagInputController.VRVersionHub : TagInputController.KBVersionHub).InstatiateTag();
            this.startedUp = true;
            this.ToggleVisible(true);
            this.startedUpCounter = 0;
            Debug.Log("Start annotating");
            // Fetched before Reset because ResetInputs calls SetupReader on it.
            reader = this.GetComponentInChildren<PaintReader>();
            Reset();
            this._cancelAction = onCancel;
            currentTexture = Source;
            if(this == KBVersion)
            {
                DesktopUser.Instance.CurrentFocuses.Add(this.InputField.GetComponent<RectTransform>());
                DesktopUser.Instance.CurrentFocuses.Add(this.GetComponent<RectTransform>());
            }
            // The source is shown as a sprite pivoted at its bottom-left corner, at 100 pixels per
            // unit.
            AnnotateTarget.sprite = Sprite.Create(this.currentTexture, new Rect(0.0f, 0.0f, this.currentTexture.width, this.currentTexture.height), new Vector2(0.0f, 0.0f), 100.0f);
            this.currentTexture.Apply();
            AnnotateTarget.enabled = true;
            this.CurrentEditStream = new Subject<Texture2D>();
            return this.CurrentEditStream;
        }

        public IEnumerator ApplyChange(Color[] source, Color[] Origin, int h1, int w1, int h2, int w2)
        {
            // Each screenshot pixel at row x, column y takes the paint pixel at the proportional
            // position: with w1 = 1920 and w2 = 960, column 1001 reads paint column 1001 * 960 /
            // 1920 = 500 by integer division.
            Color[] result = new Color[Origin.Length];

            for (int x = 0; x < h1; x++)
            {
                for (int y = 0; y < w1; y++)
                {

                    int a = y * w2 / w1;
                    int b = x * h2 / h1;
                    Color c = source[a + b * w2];
                    // Exactly transparent paint pixels keep the screenshot pixel; any other paint
                    // pixel replaces it.
                    result[y + x * w1] = c == Color.clear ? Origin[y + x * w1] : c;
                }
            }
            // The loop may run off the main thread under StartCoroutineAsync; JumpToUnity returns
            // to Unity's main thread before the texture and stream are touched.
            yield return Ninja.JumpToUnity;
            currentTexture.SetPixels(result);
            CurrentEditStream.OnNext(this.currentTexture);
            CurrentEditStream.OnCompleted();
            CurrentEditStream.Dispose();
        }
        
        public GameObject[] RegisterObjects;
        /// <summary>
        /// Set by StartVoiceRecognition; while false, dictation results are ignored.
        /// </summary>
        private bool _voiceReg;
        /// <summary>
        /// Raised by Submit and cleared by StartAnnotate; while set, UpdateWordCount leaves
        /// CommentText alone.
        /// </summary>
        private bool submitted;

        public Text nameText;
        public Text dateText;

        /// <summary>
        /// In XR this swaps with startRecordingLayer: StartVoiceRecognition shows it, and showing
        /// or resetting the panel shows startRecordingLayer again.
        /// </summary>
        public GameObject inputLayer;

        public GameObject startRecordingLayer;

        /// <summary>
        /// Day without leading zero, short month name, two-digit year and 24-hour time.
        /// </summary>
        private string ParseDateTime(DateTime time)
        {
            return time.ToLocalTime().ToString("d MMM yy HH:mm");
        }
    }
}
