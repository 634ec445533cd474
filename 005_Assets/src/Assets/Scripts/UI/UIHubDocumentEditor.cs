/*
 * Runs the panel where the local user creates an issue from an annotated screenshot or edits an
 * existing one, with a desktop copy and an XR copy that Awake stores in KBVersion or VRVersion.
 * StartAnnotate opens creation and returns a Subject; Submit takes a fresh screenshot, and
 * ApplyChange merges the painted layer into it off the main thread, then pushes the result through
 * that Subject. SetUpForEditing loads an issue, and Submit sends the edits through UGCManager or
 * the hub's EditIssue. startedUp makes ClosePanel and Cancel do nothing until Update has run twice
 * after opening, and the XR copy routes dictation into title or description.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using WelmeTor.Integration.Unity;
using WelmeTor.Integration.Unity.CielaSpike;
using WelmeTor.UGC;
using UniRx;
using TMPro;
using WelmeTor.BIM;

using WelmeTor.Common.HTTP;
using WelmeTor.Common.Hub;
using WelmeTor.Format;
using WelmeTor.Json;
using WelmeTor.Format.Resources;
using WelmeTor.Viewer;
using Property = WelmeTor.Format.Resources.Property;


namespace WelmeTor.UnityApp.UI
{
    public class UIHubDocumentEditor : MonoBehaviour
    {
        /// <summary>
        /// Extra objects registered into the VR UI layer alongside this panel each time the XR copy
        /// is shown.
        /// </summary>
        public List<GameObject> inclusionList = new List<GameObject>();

        public TMP_InputField InputFieldTitle;
        public TMP_InputField InputFieldDescription;
        public TMP_InputField InputFieldLocation;
        public Button PostButton;

        /// <summary>
        /// Visibility as last set by ToggleVisible; Cancel acts only while it is true.
        /// </summary>
        public bool Vis;

        /// <summary>
        /// Values captured from the input fields by the UpdateWordCount handlers; Submit reads
        /// these rather than the fields, because it clears the fields before it uses them.
        /// </summary>
        public string TitleText;
        public string DescriptionText;
        public string LocationText;

        public GameObject Blocker;
        public GameObject PanoramaToggle;

        /// <summary>
        /// UI context that builds the panorama checkbox in Awake.
        /// </summary>
        private UIFromCode.UIContext _panoramaCtx;

        private User _user;

        /// <summary>
        /// The desktop and XR instances, set in Awake; many methods compare this to them to choose
        /// desktop focus handling, canvas behaviour or voice cleanup.
        /// </summary>
        public static UIHubDocumentEditor KBVersion;
        public static UIHubDocumentEditor VRVersion;

        /// <summary>
        /// True from the moment StartAnnotate or SetUpForEditing opens the panel until Update
        /// clears it; while true, ClosePanel and Cancel return at once, which keeps the Reset call
        /// inside those methods from hiding the panel they just showed.
        /// </summary>
        bool startedUp;
        /// <summary>
        /// Counts Update calls since opening; with the check at less than 1, startedUp is cleared
        /// on the second Update.
        /// </summary>
        int startedUpCounter;

        /// <summary>
        /// Subject returned by StartAnnotate; ApplyChange sends it the merged texture and completes
        /// it, Cancel completes it with no value, and both dispose it.
        /// </summary>
        Subject<Texture2D> CurrentEditStream;

        /// <summary>
        /// One-shot callback for a thumbnail that was still downloading; GetThumbnail invokes it
        /// and then clears it.
        /// </summary>
        Action<Texture2D> ssLoaded;

        /// <summary>
        /// Paint layer looked up lazily in the first StartAnnotate or SetUpForEditing; ResetInputs
        /// and Submit depend on it being set.
        /// </summary>
        private PaintReader reader;

        public Image AnnotateTarget;
        /// <summary>
        /// Screenshot being shown or annotated; on creation Submit replaces it with a fresh
        /// screenshot, and ApplyChange writes the merged pixels into that one.
        /// </summary>
        private Texture2D currentTexture;

        public CanvasGroup _canvasGroup;

        /// <summary>
        /// Caller's cancel callback from StartAnnotate, invoked at most once by Cancel.
        /// </summary>
        private Action _cancelAction;

        /// <summary>
        /// Set by Submit before it clears the fields, so the change handlers stop copying field
        /// text into TitleText, DescriptionText and LocationText.
        /// </summary>
        bool submitted;

        /// <summary>
        /// Chooses between the creation and editing paths in Submit and Cancel.
        /// </summary>
        public bool isCreating = true;

        public GameObject startRecordingLayer;
        public GameObject startRecordingLayerDescription;
        public Sprite _startAnnotateSprite;
        public Sprite _stopAnnotateSprite;

        public Image titleButtonImage;
        public Image descriptionButtonImage;
        [SerializeField]
        private Sprite _emptyBim360Sprite;
        [SerializeField]
        private Sprite _WelmeTorLogo;
        /// <summary>
        /// True when the edited issue has no screenshot and a fallback sprite is shown, so no
        /// thumbnail sprite is applied.
        /// </summary>
        private bool defaultImage = false;
       
        public string objName = "";

        private int editingIndex;

        /// <summary>
        /// True while dictation should write into the fields; both dictation text handlers ignore
        /// text while it is false.
        /// </summary>
        private bool _voiceReg;

        /// <summary>
        /// Routes dictation text: true sends it to the title, false to the description.
        /// </summary>
        private bool titleVoice;

        
        /// <summary>
        /// Passed with RXVoiceFailedReason to the hover tooltips of both record buttons; the
        /// subscription in Awake disables those buttons while it is true.
        /// </summary>
        public ReactiveProperty<bool> RXVoiceFailed = new ReactiveProperty<bool>();
        public ReactiveProperty<string> RXVoiceFailedReason = new ReactiveProperty<string>();

        /// <summary>
        /// Extra objects registered into the VR layer on the next showing only; ToggleVisible sets
        /// it back to null on every call, so it has to be assigned again before each showing.
        /// </summary>
        public GameObject[] RegisterObjects;

        /// <summary>
        /// en-US casing rules used by VRSetUpText, so title casing does not depend on the machine's
        /// culture.
        /// </summary>
        TextInfo textInfo = new CultureInfo("en-US", false).TextInfo;

        /// <summary>
        /// Set when a final dictation result fills the title or description, so InitGeneratedVRText
        /// leaves that field alone; cleared by Reset, and by ResetInputs in XR.
        /// </summary>
        private bool customTitle = false;
        private bool customDescription = false;

        public void Awake()
        {
            
            // A copy of this panel under another user's UI root is destroyed, so only the local
            // user's copy sets the statics and speech handlers.
            if (!UserUIRoot.IsMine(transform))
            {
                Debug.Log("[VRC Canvas Annotation] Canvas annotation on remote user, destroy");

                Destroy(gameObject);
                return;
            }
            _user = GetComponentInParent<User>();

            // In XR the text fields cannot be typed into; the record layers stay on so dictation
            // provides the text.
            if (UserUIRoot.IsXR(transform))
            {
                VRVersion = this;
                InputFieldTitle.interactable = false;
                InputFieldDescription.interactable = false;
                startRecordingLayer.SetActive(true);
                startRecordingLayerDescription.SetActive(true);

                TooltipHoverTrigger.AttachHoverTipTrigger(startRecordingLayer.gameObject, RXVoiceFailed, RXVoiceFailedReason);
                TooltipHoverTrigger.AttachHoverTipTrigger(startRecordingLayerDescription.gameObject, RXVoiceFailed, RXVoiceFailedReason);

                // DistinctUntilChanged makes the record buttons change only when the failure flag
                // actually flips, and AddTo ties the subscription to this component's lifetime.
                RXVoiceFailed.DistinctUntilChanged().Subscribe(a =>
                {
                    startRecordingLayerDescription.GetComponentInChildren<Button>().interactable = !a;
                    startRecordingLayer.GetComponentInChildren<Button>().interactable = !a;
                    
                }).AddTo(this);
                
            }
            else
            {
                KBVersion = this;
                startRecordingLayer.SetActive(false);
                startRecordingLayerDescription.SetActive(false);
            }

            if (PanoramaToggle != null)
            {
                _panoramaCtx = new UIFromCode.UIContext(PanoramaToggle, true, true);
                
                // The checkbox binds to a setting path prefixed VRUI or KBUI, depending on which
                // copy this is.
                _panoramaCtx.Checkbox("Panorama".Localize(), new UIFromCode.UIBinding((UserUIRoot.IsXR(transform) ? "VRUI" : "KBUI") + "/PanoramaScreenshot"));
                    
            }

            // Runs after KBVersion or VRVersion is set, so ToggleVisible takes the matching branch
            // and the panel starts hidden.
            ToggleVisible(false);
        }

        public void Start()
        {
            // Dictation handlers are attached only for the local XR copy, and only when not
            // running standalone.
            if (!GlobalData.Options.IsStandalone && UserUIRoot.IsXR(transform) && UserUIRoot.IsMine(transform))
            {
                if (SpeechRecognizer.Recognizer != null)
                {
                    print("voice recognize is initialized ");
                    SpeechRecognizer.Recognizer.DictationResult += _recognizer_DictationResult;
                    SpeechRecognizer.Recognizer.DictationError += _recognizer_DictationError;
                    SpeechRecognizer.Recognizer.DictationHypothesis += _recognizer_DictationHypothesis;
                }
            }
        }

        private void OnDestroy()
        {
            // Detaches the same handlers so the recognizer stops calling into a destroyed
            // component; this checks XR and ownership but not the standalone option.
            if (UserUIRoot.IsXR(transform) && UserUIRoot.IsMine(transform))
            {
                if (SpeechRecognizer.Recognizer != null)
                {
                    SpeechRecognizer.Recognizer.DictationResult -= _recognizer_DictationResult;
                    SpeechRecognizer.Recognizer.DictationError -= _recognizer_DictationError;
                    SpeechRecognizer.Recognizer.DictationHypothesis -= _recognizer_DictationHypothesis;
                }
            }
        }

        public void ToggleTitleVoice()
        {
            print("VOICE TO TEXT TITLE ACTIVATED ");
            // Whether this starts or stops depends only on _voiceReg, not on which field's button
            // was pressed, so pressing the title button while the description is recording stops
            // recording.
            if (!_voiceReg)
            {
                StartVoiceRecognition();
            }
            else
            {
                StopVoiceRecognition();
            }
            // titleVoice is set after the toggle, so even a stopping press points later results at
            // the title.
            titleVoice = true;
            InputFieldTitle.textComponent.color = new Color(1, 1, 1);
            // The sprite is read after the toggle, so it shows the stop icon only if recording
            // actually started.
            titleButtonImage.sprite = _voiceReg ? _stopAnnotateSprite : _startAnnotateSprite;
            startRecordingLayer.GetComponentInChildren<Button>().interactable = !RXVoiceFailed.Value;
        }

        public void ToggleDescription()
        {
            print("VOICE TO TEXT DESCRIPTION ACTIVATED ");
            if (!_voiceReg)
            {
                StartVoiceRecognition();
            }
            else
            {
                StopVoiceRecognition();
            }

            // Only the description button's sprite is updated here; the title button keeps
            // whatever icon it had.
            titleVoice = false;
            InputFieldDescription.textComponent.color = new Color(1, 1, 1);
            descriptionButtonImage.sprite = _voiceReg ? _stopAnnotateSprite : _startAnnotateSprite;
            startRecordingLayerDescription.GetComponentInChildren<Button>().interactable = !RXVoiceFailed.Value;
        }

        private void StopVoiceForAll()
        {
            // Transform.Find returns null when a field has no child named Text; the resulting
            // exception is caught and logged so the caller carries on, though the steps after the
            // failing line are skipped.
            try
            {
                StopVoiceRecognition();
                titleVoice = false;
                descriptionButtonImage.sprite = _voiceReg ? _stopAnnotateSprite : _startAnnotateSprite;
                titleButtonImage.sprite = _voiceReg ? _stopAnnotateSprite : _startAnnotateSprite;
                InputFieldDescription.transform.Find("Text").GetComponent<Text>().color = new Color(1, 1, 1);
                InputFieldTitle.transform.Find("Text").GetComponent<Text>().color = new Color(1, 1, 1);
                startRecordingLayerDescription.GetComponentInChildren<Button>().interactable = !RXVoiceFailed.Value;
                startRecordingLayer.GetComponentInChildren<Button>().interactable = !RXVoiceFailed.Value;
            }
            catch (Exception e)
            {
                Debug.Log("[UIHubDocumentEditor][StopVoiceForAll]\n" + e.Message);
            }
        }

        public void StartVoiceRecognition()
        {
            print("START VOICE TO TEXT");
            // With no network the attempt is refused: the failure flag and reason are set, both
            // record buttons are disabled and _voiceReg is forced false before returning.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                DialogueController.LocalVRInstance.CallDialogue("Speech recognizer is not available due to the lack of Internet connection.", 3);
                RXVoiceFailed.Value = true;
                RXVoiceFailedReason.Value = "Speech recognizer is not available due to the lack of Internet connection.";
                startRecordingLayerDescription.GetComponentInChildren<Button>().interactable = false;
                startRecordingLayer.GetComponentInChildren<Button>().interactable = false;
                _voiceReg = false;
                descriptionButtonImage.sprite = _voiceReg ? _stopAnnotateSprite : _startAnnotateSprite;
                titleButtonImage.sprite = _voiceReg ? _stopAnnotateSprite : _startAnnotateSprite;

                return;
            }
            // _voiceReg becomes true only when the recognizer was not already running; if it was,
            // _voiceReg keeps its old value while Start is still called.
            if (SpeechRecognizer.Recognizer.Status != UnityEngine.Windows.Speech.SpeechSystemStatus.Running)
            {
                _voiceReg = true;
                
            }

            try
            {
                
                
                Debug.Log(SpeechRecognizer.Recognizer.Status);
                SpeechRecognizer.Recognizer.Start();
            }
            catch (Exception e)
            {
                // Any exception from Start is treated as a missing recognizer setup and produces
                // the same disabled state as the offline case.
                DialogueController.LocalVRInstance.CallDialogue("Speech recognizer is not set up on your computer system.", 3);
                RXVoiceFailed.Value = true;
                RXVoiceFailedReason.Value = "Speech recognizer is not set up on your computer system.";
                Debug.LogWarning(e.Message);
                startRecordingLayerDescription.GetComponentInChildren<Button>().interactable = false;
                startRecordingLayer.GetComponentInChildren<Button>().interactable = false;
                _voiceReg = false;
                descriptionButtonImage.sprite = _voiceReg ? _stopAnnotateSprite : _startAnnotateSprite;
                titleButtonImage.sprite = _voiceReg ? _stopAnnotateSprite : _startAnnotateSprite;
            }
        }

        public void StopVoiceRecognition()
        {
            print("STOP VOICE TO TEXT");
            // Offline, this returns before clearing _voiceReg or stopping the recognizer, so only
            // the buttons and the failure flag change.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                DialogueController.LocalVRInstance.CallDialogue("Speech recognizer is not available due to the lack of Internet connection.", 3);
                RXVoiceFailed.Value = true;
                RXVoiceFailedReason.Value = "Speech recognizer is not available due to the lack of Internet connection.";
                startRecordingLayerDescription.GetComponentInChildren<Button>().interactable = false;
                startRecordingLayer.GetComponentInChildren<Button>().interactable = false;
                
                return;
            }
            _voiceReg = false;

            try
            {
                // Stop is called only while the recognizer reports Running.
                if (SpeechRecognizer.Recognizer.Status == UnityEngine.Windows.Speech.SpeechSystemStatus.Running)
                {
                    SpeechRecognizer.Recognizer.Stop();
                    
                } 
            }
            catch (Exception e)
            {
                DialogueController.LocalVRInstance.CallDialogue("Speech recognizer is not set up on your computer system.", 3);
                RXVoiceFailed.Value = true;
                RXVoiceFailedReason.Value = "Speech recognizer is not set up on your computer system.";
                Debug.LogWarning(e.Message);
                startRecordingLayerDescription.GetComponentInChildren<Button>().interactable = false;
                startRecordingLayer.GetComponentInChildren<Button>().interactable = false;
            }
        }

        private void _recognizer_DictationHypothesis(string text)
        {
            print("manager p " + text);

            // Partial results replace the whole field text and tint it yellow to mark it as
            // provisional; customTitle and customDescription are not set until a final result
            // arrives.
            if (_voiceReg)
            {
                if (titleVoice)
                {
                    InputFieldTitle.text = text;
                    InputFieldTitle.transform.Find("Text").GetComponent<Text>().color = new Color(1, 1, 0);
                }
                else
                {
                    InputFieldDescription.text = text;
                    InputFieldDescription.transform.Find("Text").GetComponent<Text>().color = new Color(1, 1, 0);
                }
            }
        }

        private void _recognizer_DictationError(string error, int hresult)
        {
            print("manager q " + error);
            Debug.Log(error);
            DialogueController.LocalVRInstance.CallDialogue("Speech recognizer is not available, please check your Windows settings", 5);
            RXVoiceFailed.Value = true;
            RXVoiceFailedReason.Value = "Speech recognizer is not available, please check your Windows settings";

            startRecordingLayerDescription.GetComponentInChildren<Button>().interactable = false;
            startRecordingLayer.GetComponentInChildren<Button>().interactable = false;
        }

        private void _recognizer_DictationResult(string text, UnityEngine.Windows.Speech.ConfidenceLevel confidence)
        {
            print("manager r " + text + " is voice rec on " + _voiceReg + " title or description "+ titleVoice);
            

            // Final results replace the field, restore white text and set the custom flag, so
            // generated VR text will not overwrite them.
            if (_voiceReg)
            {
                if (titleVoice)
                {
                    InputFieldTitle.text = text;
                    InputFieldTitle.transform.Find("Text").GetComponent<Text>().color = new Color(1, 1, 1);
                    Debug.Log("changing title text");
                    customTitle = true;
                }
                else
                {
                    InputFieldDescription.text = text;
                    InputFieldDescription.transform.Find("Text").GetComponent<Text>().color = new Color(1, 1, 1);
                    Debug.Log("changing description text");
                    customDescription = true;
                }
            }
        }

        public void Update()
        {
            // Opening resets startedUpCounter to 0, so the first Update only raises it to 1 and
            // the second clears startedUp; after that each frame just keeps startedUp false.
            if (startedUpCounter < 1)
            {
                startedUpCounter++;
                return;
            }
            startedUp = false;
        }

        public void UpdateWordCount(string newString)
        {
            // Despite the name, nothing is counted: the new text is stored unless a submit has
            // already happened, and any edit enables the Post button again.
            if (submitted == false)
            {
                TitleText = newString;
            }
            if (PostButton.interactable == false)
            {
                PostButton.interactable = true;
            }
        }

        public void UpdateWordCountDescription(string newString)
        {
            if (submitted == false)
            {
                DescriptionText = newString;
            }
            if (PostButton.interactable == false)
            {
                PostButton.interactable = true;
            }
        }

        public void UpdateWordCountLocation(string newString)
        {

            if (submitted == false)
            {
                LocationText = newString;
            }
            if (PostButton.interactable == false)
            {
                PostButton.interactable = true;
            }
        }

        public async void Submit()
        {
            // async void means callers cannot await this method, and exceptions after the first
            // await do not reach them; offline, the message goes to the desktop or VR dialogue,
            // whichever matches this copy.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                if (!UserUIRoot.IsXR(transform))
                {
                    DialogueController.KBInstance.CallDialogue("Unable to Submit, please check your internet connection.", 1);

                }
                else
                {
                    DialogueController.LocalVRInstance.CallDialogue("Unable to Submit, please check your internet connection.", 1);

                }
                return;

            }
            // Only the title is required; the message names the current backend and uses a display
            // label for one specific backend string.
            if (string.IsNullOrEmpty(TitleText))
            {
                //need to validate fields
                if (!UserUIRoot.IsXR(transform))
                {
                    DialogueController.KBInstance.CallDialogue("Title is required for " + (HttpClientHub.Instance._backend.Backend.ToString() == HubStrings.BIM360 ? "Bim 360" : HttpClientHub.Instance._backend.Backend.ToString()) + " Issues.", 1);

                }
                else
                {
                    DialogueController.LocalVRInstance.CallDialogue("Title is required for " + (HttpClientHub.Instance._backend.Backend.ToString() == HubStrings.BIM360 ? "Bim 360" : HttpClientHub.Instance._backend.Backend.ToString()) + " Issues.", 1);

                }
                return;
            }

            // submitted is set before the fields are nulled, so clearing them does not overwrite
            // the captured TitleText, DescriptionText and LocationText that the editing branch
            // reads below.
            submitted = true;
            // ClosePanel returns early while startedUp is true, which is why the desktop focus
            // entries are removed again below.
            ClosePanel();
            InputFieldTitle.text = null;
            InputFieldDescription.text = null;
            InputFieldLocation.text = null;

            VRUIDropdownManager.ClearTopKBDropDownInfo();



            if (this == KBVersion)
            {
                DesktopUser.Instance.CurrentFocuses.Remove(InputFieldTitle.GetComponent<RectTransform>());
                DesktopUser.Instance.CurrentFocuses.Remove(InputFieldDescription.GetComponent<RectTransform>());
                DesktopUser.Instance.CurrentFocuses.Remove(InputFieldLocation.GetComponent<RectTransform>());
                DesktopUser.Instance.CurrentFocuses.Remove(GetComponent<RectTransform>());
            }

            if (isCreating)
            {
                Debug.Log("[VRC Screenshot Annotation] Annotation completed");
                // The annotation is merged onto a newly taken screenshot, not onto the Source
                // texture passed to StartAnnotate.
                currentTexture = ScreenshotTaker.Instance.TakeNewScreenShot(UserUIRoot.IsXR(transform));

                //take the original currentTexture to merge with the edits made 
                currentTexture.Apply();

                if (CurrentEditStream != null)
                {
                    // The merge runs as a CielaSpike thread coroutine, so only plain pixel arrays
                    // and sizes are passed in; the paint layer may differ in size from the
                    // screenshot.
                    this.StartCoroutineAsync(ApplyChange(reader.PaintTarget.GetPixels(), currentTexture.GetPixels(), currentTexture.height, currentTexture.width, reader.PaintTarget.height, reader.PaintTarget.width));
                }
            }
            else
            {
                bool _isXR = UserUIRoot.IsXR(transform);
                Debug.Log("[VRC Screenshot Annotation] Editing completed");

                // The issue to edit is the one currently selected on the local user, matched by ID
                // in the issue list of the desktop or XR docs page.
                var targetID = User.LocalInstance.RxSelectedIssueId.Value;

                List<IssueItemModel> _issueList = _isXR ? UIDocsPage.VRVersion.issueModelList : UIDocsPage.KBVersion.issueModelList;
                // With no hub backend the edit stays local: the matching model is updated in
                // place, converted and passed to UGCManager; if nothing matches, the default new
                // Issue is passed.
                if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
                {
                    WelmeTor.UGC.Issue _payload = new WelmeTor.UGC.Issue();
                    foreach (IssueItemModel item in _issueList)
                    {
                        if (item.AssignedIssue.ID == targetID)
                        {
                            item.AssignedIssue.Title = TitleText;
                            item.AssignedIssue.Description = DescriptionText;
                            item.AssignedIssue.Status = _isXR ? StatusInputController.VRVersionHub.currentID : StatusInputController.KBVersionHub.currentID;
                            item.AssignedIssue.Type = _isXR ? TagInputController.VRVersionHub.currentID : TagInputController.KBVersionHub.currentID;
                            item.AssignedIssue.DueDate = _isXR ? DateInputController.VRVersion.dueDate : DateInputController.KBVersion.dueDate;
                            item.AssignedIssue.AssignedTo = _isXR ? AssignInputController.VRVersion.currentAssigned : AssignInputController.KBVersion.currentAssigned;
                            item.AssignedIssue.Location = LocationText; //get the location
                            _payload = UGCExtensions.ConvertHubIssueToIssue(item.AssignedIssue);
                            break;
                        }
                    }
                    UGCManager.Instance.CreateOrUpdate<WelmeTor.UGC.Issue>(_payload, targetID, true, null);
                }
                else
                {
                    HubIssue _payloadHub = new HubIssue();
                    foreach (IssueItemModel item in _issueList)
                    {
                        if (item.AssignedIssue.ID == targetID)
                        {
                            // The matching list item becomes the payload; if none matches, the
                            // fields are set on a fresh HubIssue.
                            _payloadHub = item.AssignedIssue;
                            break;
                        }
                    }
                    _payloadHub.Title = TitleText;
                    _payloadHub.Description = DescriptionText;
                    _payloadHub.Status = _isXR ? StatusInputController.VRVersionHub.currentID : StatusInputController.KBVersionHub.currentID;
                    _payloadHub.Type = _isXR ? TagInputController.VRVersionHub.currentID : TagInputController.KBVersionHub.currentID;
                    _payloadHub.DueDate = _isXR ? DateInputController.VRVersion.dueDate : DateInputController.KBVersion.dueDate;
                    _payloadHub.AssignedTo = _isXR ? AssignInputController.VRVersion.currentAssigned : AssignInputController.KBVersion.currentAssigned;
                    _payloadHub.Location = LocationText; 
                    // BIMManager.SceneOffSet is added to the tag position before sending.
                    _payloadHub.TagPosition = _payloadHub.TagPosition + BIMManager.SceneOffSet;
                    // Serializing and parsing again turns the HubIssue into the Common.Hub.Issue
                    // type that EditIssue takes.
                    WelmeTor.Common.Hub.Issue _tempIssue = HubGlobal.ConvertJSON<WelmeTor.Common.Hub.Issue>(HubGlobal.SerializeJSON(_payloadHub));
                    _tempIssue.ModifiedDate = _tempIssue.CreationDate;
                    var response = await HubGlobal.AppHubClient.EditIssue(HubGlobal.OrganizationID, HubGlobal.ProjectID, _tempIssue);

                    // A non-empty ErrorMessage counts as failure: every dialogue that exists is
                    // told, the local item is not refreshed, and the method returns before the
                    // tool switch and the voice cleanup.
                    if (!string.IsNullOrEmpty(response.ErrorMessage))
                    {
                        Debug.LogWarning(string.Format("[UIHubDocumentEditor] EditIssue Failed. StatusCode: {0}. Error: {1}", response.StatusCode, response.ErrorMessage));
                        Debug.Log("[UIHubDocumentEditor][HUB testing] Editing failed " + _payloadHub.Title); //if editing fails dont refresh the item
                        if (DialogueController.KBInstance != null)
                        {
                            DialogueController.KBInstance.CallDialogue("Issue '" + _payloadHub.Title + "' has failed to send to " + HttpClientHub.Instance.BackEndID, 5);
                        }
                        if (DialogueController.LocalVRInstance != null)
                        {
                            DialogueController.LocalVRInstance.CallDialogue("Issue '" + _payloadHub.Title + "' has failed to send to " + HttpClientHub.Instance.BackEndID, 5);
                        }
                        return;
                    }
                    Debug.Log("patching issue is done need to refresh the item for it ");
                    // The local copy is refreshed only after a successful hub call.
                    UGCManager.Instance.EditSingleIssue(_payloadHub);
                }

                // After an edit, the matching tool manager switches back to the Inspector tool.
                if (_isXR)
                {
                    _user.XRToolManager.CurrentTool = UserToolType.Inspector;
                }
                else
                {
                    _user.KBToolManager.CurrentTool = UserToolType.Inspector;
                }
            }

            // Only the XR copy runs dictation, so only it needs to stop voice input here.
            if (this == VRVersion)
            {
                StopVoiceForAll();
            }
        }

        public void ClosePanel()
        {
            print("end in put");
            // Unity's overloaded equality makes this true for a destroyed component, so calls that
            // arrive after destruction do nothing.
            if (this == null)
            {
                return;
            }
            if (startedUp == true)
            {
                return;
            }
            ToggleVisible(false);
            // The desktop copy also drops its input fields and panel from
            // DesktopUser.CurrentFocuses.
            if (this == KBVersion)
            {
                DesktopUser.Instance.CurrentFocuses.Remove(InputFieldTitle.GetComponent<RectTransform>());
                DesktopUser.Instance.CurrentFocuses.Remove(InputFieldDescription.GetComponent<RectTransform>());
                DesktopUser.Instance.CurrentFocuses.Remove(InputFieldLocation.GetComponent<RectTransform>());
                DesktopUser.Instance.CurrentFocuses.Remove(GetComponent<RectTransform>());
            }
        }

        public void ToggleVisible(bool visibility)
        {
            Vis = visibility;
            // The desktop copy also toggles the Blocker, and when hidden its canvas group is made
            // transparent and non-interactive rather than the object being deactivated.
            if (KBVersion == this)
            {
                if (Blocker)
                {
                    Blocker.SetActive(Vis);
                }
                _canvasGroup.blocksRaycasts = Vis;
                _canvasGroup.interactable = Vis;
                _canvasGroup.alpha = Vis ? 1 : 0;
            }
            if (VRVersion == this)
            {
                _canvasGroup.alpha = visibility ? 1 : 0;
                _canvasGroup.blocksRaycasts = (visibility);
                _canvasGroup.interactable = visibility;
                // On showing, the XR panel's parent is placed one unit in front of the eye and
                // turned so its forward axis matches the eye's forward direction.
                if (visibility)
                {
                    _voiceReg = false;
                    transform.parent.position = User.LocalInstance.XRRig.Eye.position + User.LocalInstance.XRRig.Eye.forward;
                    transform.parent.LookAt(transform.parent.position + User.LocalInstance.XRRig.Eye.forward);

                    startRecordingLayer.SetActive(true);
                    startRecordingLayerDescription.SetActive(true);
                }

                if (visibility)
                {
                    // Registers this panel as a new VR layer with Cancel as its callback, then
                    // adds the inclusion list and any pending RegisterObjects.
                    VRUIDropdownManager.NewVRLayerObj(gameObject, Cancel);

                    foreach (var item in inclusionList)
                    {
                        VRUIDropdownManager.AddVRLayerObj(item);
                    }

                    if (RegisterObjects != null)
                    {
                        foreach (var item in RegisterObjects)
                        {
                            VRUIDropdownManager.AddVRLayerObj(item);
                        }
                    }
                }
            }

            // AnnotateTarget follows visibility for both copies, and RegisterObjects is cleared on
            // every call, whether showing or hiding.
            AnnotateTarget.enabled = Vis;
            RegisterObjects = null;
        }

        public void Cancel()
        {
            if (this == null)
            {
                return;
            }
            if (startedUp == true)
            {
                return;
            }
            print("[UIdoceditor]cancel");
            // Acts only while the panel is visible, so a second Cancel does nothing.
            if (Vis)
            {
                if (this == VRVersion)
                {
                    StopVoiceForAll();
                }
                // On creation the Subject completes without a value, so subscribers see the
                // annotation end with no texture; the caller's onCancel runs once and is then
                // dropped.
                if (isCreating)
                {
                    CurrentEditStream.OnCompleted();
                    CurrentEditStream.Dispose();

                    if (_cancelAction != null)
                    {
                        _cancelAction();
                        _cancelAction = null;
                    }
                }
                else
                {
                    // On editing, cancelling clears the selected issue on the owning user.
                    _user.RxSelectedIssueId.Value = null;
                }
                ClosePanel();
                InputFieldTitle.text = null;
                InputFieldDescription.text = null;
                InputFieldLocation.text = null;
            }
        }

        // Sets up the objName variable depending on the element id given
        public void VRSetUpText(int eleId)
        {
            Property currentProperty;
            // Without a property for the element the name falls back to Screenshot; otherwise the
            // property name is title-cased, so basic wall becomes Basic Wall (ToTitleCase leaves
            // all-caps words as they are).
            if (!BIMManager.Instance.TryGetProperty(eleId, out currentProperty))
            {
                objName = "Screenshot";
                return;
            }

            objName = textInfo.ToTitleCase($"{currentProperty.Name}");            
        }

        public void InitGeneratedVRText()
        {
            string tag = HubColorManager.GetStringTypeWPrefix(TagInputController.VRVersionHub.currentID);
            string onlyTag = HubColorManager.GetStringType(TagInputController.VRVersionHub.currentID);
            // Because + binds tighter than ?:, a name over 30 characters is cut to its first 29
            // with no type suffix, while a shorter one gets the suffix: Door with type text X
            // gives Door - X.
            if (!customTitle)
            {

                InputFieldTitle.text = (objName.Length > 30) ? objName.Substring(0, 29) : objName + " - " + onlyTag;
            }
            // The description uses the prefixed form of the type text; each field is skipped if
            // dictation has already filled it.
            if (!customDescription)
            {
                InputFieldDescription.text = "The " + tag + " issue for this " + objName + " is generated using WelmeTor's VR.";
            }
           

        }

        public void Reset()
        {
            print("[UIdoceditor]reset");
            // StartAnnotate and SetUpForEditing call this while startedUp is true, so the
            // ClosePanel here does nothing for them and only the inputs and fields are cleared.
            ResetInputs();

            ClosePanel();
            InputFieldTitle.text = null;
            InputFieldDescription.text = null;
            InputFieldLocation.text = null;

            customDescription = false;
            customTitle = false;
        }

        public void ResetInputs()
        {
            print("[UIdoceditor]resetinput");
            // Needs reader to be assigned; StartAnnotate and SetUpForEditing look it up before
            // they call Reset.
            reader.SetupReader();
            // In XR it also stops dictation and clears the custom flags, so generated text can
            // fill the fields again.
            if (UserUIRoot.IsXR(transform))
            {
                StopVoiceRecognition();

                customDescription = false;
                customTitle = false;
                
            }
        }

        public IObservable<Texture2D> StartAnnotate(Texture2D Source, Vector3 pos, Action onCancel = null)
        {
            // These flags send Submit down the creation path and let the change handlers record
            // input again.
            isCreating = true;
            submitted = false;

            (UserUIRoot.IsXR(transform) ? TagInputController.VRVersionHub : TagInputController.KBVersionHub).ResetTypeDropdown();
            (UserUIRoot.IsXR(transform) ? StatusInputController.VRVersionHub : StatusInputController.KBVersionHub).ResetTypeDropdown();
            // startedUp is raised before the Reset call below so that the ClosePanel inside Reset
            // leaves the panel open; resetting the counter restarts the two-Update window.
            startedUp = true;
            ToggleVisible(true);
            startedUpCounter = 0;

            if (PanoramaToggle != null)
            {
                PanoramaToggle.gameObject.SetActive(true);
            }

            Debug.Log("Start annotating");

            // GetComponentInChildren without includeInactive skips inactive children, so the paint
            // reader must be active at the first lookup.
            if (reader == null)
                reader = GetComponentInChildren<PaintReader>();

            reader.gameObject.SetActive(true);

            // Reset clears the location field and the custom flags, so it has to run before the
            // location text and the generated VR text are filled in.
            Reset();

            _cancelAction = onCancel;

            currentTexture = Source;

            //set up the location text

            string _loc = "Location - N/A";
            // The intersection part comes first, then the level part: nearest intersection grids A
            // and 3 with nearest level below L2 give Located A : 3 L2; with neither kind of data
            // the text stays Location - N/A.
            if(BIMManager.Instance.Intersections.Count > 0 || BIMManager.Instance.Levels.Count > 0)
            { 
                _loc = "Located";
                if (BIMManager.Instance.Intersections.Count > 0)
                {
                    var _intersect = BIMManager.Instance.GetNearestIntersection(pos);
                    _loc += " " + _intersect.Value.Key.GivenName + " : " + _intersect.Value.Value.GivenName;
                }

                if (BIMManager.Instance.Levels.Count > 0 )
                {
                    // The level below pos is preferred, falling back to the nearest level above.
                    var _lvl = BIMManager.Instance.GetNearestLevelBelow(pos);
                    if(_lvl == null)
                    {
                        _lvl = BIMManager.Instance.GetNearestLevelAbove(pos);
                    }

                    _loc += " " + _lvl.GivenName;

                }
                
            }
            InputFieldLocation.text = _loc;


            // The desktop copy adds its fields and panel to DesktopUser.CurrentFocuses; ClosePanel
            // and Submit remove them.
            if (this == KBVersion)
            {
                DesktopUser.Instance.CurrentFocuses.Add(InputFieldTitle.GetComponent<RectTransform>());
                DesktopUser.Instance.CurrentFocuses.Add(InputFieldLocation.GetComponent<RectTransform>());
                DesktopUser.Instance.CurrentFocuses.Add(InputFieldDescription.GetComponent<RectTransform>());
                DesktopUser.Instance.CurrentFocuses.Add(GetComponent<RectTransform>());
            }

            if (this == VRVersion)
            {
                //update the text here
                InitGeneratedVRText();

            }

            // The sprite covers the whole texture, with a bottom-left pivot and 100 pixels per
            // unit.
            AnnotateTarget.sprite = Sprite.Create(currentTexture, new Rect(0, 0, currentTexture.width, currentTexture.height), new Vector2(0, 0), 100);
            currentTexture.Apply();

            AnnotateTarget.enabled = true;

            // A new Subject is made for each annotation; Submit merges only when it is non-null,
            // and Cancel completes and disposes it.
            CurrentEditStream = new Subject<Texture2D>();

            return CurrentEditStream;
        }

        public void SetUpForEditing(HubIssue issue)
        {
            // Editing mode: Submit updates the selected issue instead of merging a screenshot, and
            // the panorama option and paint layer are hidden.
            isCreating = false;
            submitted = false;

            startedUp = true;
            ToggleVisible(true);
            startedUpCounter = 0;

            if (PanoramaToggle != null)
            {
                PanoramaToggle.gameObject.SetActive(false);
            }

            Debug.Log("Start editing");

            if (reader == null)
                reader = GetComponentInChildren<PaintReader>();

            reader.gameObject.SetActive(false);

            Reset();

            defaultImage = false;
            // Only the first viewport's screenshot is used; with none, a fallback sprite chosen by
            // backend is shown with its aspect preserved.
            if (issue.Viewports.Count > 0 && !string.IsNullOrEmpty(issue.Viewports[0].Screenshot))
            {
                currentTexture = GetThumbnail(issue.Viewports[0].Screenshot);
            }
            else
            {
                defaultImage = true;
                AnnotateTarget.sprite = HttpClientHub.Instance.BackEndID == HubStrings.BIM360 ? _emptyBim360Sprite : _WelmeTorLogo;
                AnnotateTarget.preserveAspect = true;
            }
            IssueItemModel intiIssue = new IssueItemModel();
            intiIssue.AssignedIssue = issue;
            UIDocsPage uiDocPage = this == KBVersion ? UIDocsPage.KBVersion : UIDocsPage.VRVersion;

            InputFieldTitle.text = issue.Title;
            InputFieldDescription.text = issue.Description;
            InputFieldLocation.text = issue.Location;

            bool _isVR = this == VRVersion;

            // Since ?: binds looser than !=, this reads as _isVR ? VRVersion : (KBVersion !=
            // null); the VR branch relies on UnityEngine.Object's implicit bool, so either way it
            // checks that the chosen controller exists.
            if (_isVR ? AssignInputController.VRVersion : AssignInputController.KBVersion != null)
            {
                (_isVR ? AssignInputController.VRVersion : AssignInputController.KBVersion).SetUpAs(issue.AssignedTo);
            }

            // Same precedence as the check above, applied to the status controller.
            if (_isVR ? StatusInputController.VRVersionHub : StatusInputController.KBVersionHub != null)
            {
                StatusInputController _ctrl = (_isVR ? StatusInputController.VRVersionHub : StatusInputController.KBVersionHub);
                List<string> _permittedStatus = new List<string>();
                // For any backend other than the one excluded here, permitted statuses come from a
                // PermittedStatuses array in the issue's Extensions; otherwise an empty list is
                // passed.
                if (HubGlobal.BackendID != HubGlobal.BackendType.WelmeTor)
                {
                    JsonArray _jsonArray = issue.Extensions != null && issue.Extensions.ContainsKey("PermittedStatuses") && issue.Extensions["PermittedStatuses"] != null ? issue.Extensions["PermittedStatuses"].AsArray : null;
                    if (_jsonArray != null)
                    {
                        foreach (var _val in _jsonArray)
                        {
                            _permittedStatus.Add(_val.AsStringValue);
                        }
                    }
                }

                _ctrl.SetUpAs(issue.Status, _permittedStatus);
            }
            // Same precedence as the checks above; the due date below is set without such a check.
            if (_isVR ? TagInputController.VRVersionHub : TagInputController.KBVersionHub != null)
            {
                (_isVR ? TagInputController.VRVersionHub : TagInputController.KBVersionHub).SetUpAs(issue.Type);
            }
            (_isVR ? DateInputController.VRVersion : DateInputController.KBVersion).dueDate = issue.DueDate;

            // This tests _isVR rather than KBVersion, so any copy that is not the VR one adds
            // desktop focus entries.
            if (!_isVR)
            {
                DesktopUser.Instance.CurrentFocuses.Add(InputFieldTitle.GetComponent<RectTransform>());
                DesktopUser.Instance.CurrentFocuses.Add(InputFieldLocation.GetComponent<RectTransform>());
                DesktopUser.Instance.CurrentFocuses.Add(InputFieldDescription.GetComponent<RectTransform>());
                DesktopUser.Instance.CurrentFocuses.Add(GetComponent<RectTransform>());
            }

            if (!defaultImage)
            {

                // A null currentTexture means the thumbnail is still downloading, so the sprite is
                // set later from the ssLoaded callback that GetThumbnail fires.
                if (currentTexture == null)
                {
                    ssLoaded += a =>
                    {
                        AnnotateTarget.sprite = Sprite.Create(a, new Rect(0, 0, a.width, a.height), new Vector2(0, 0), 100);
                        a.Apply();
                    };
                }
                else
                {
                    AnnotateTarget.sprite = Sprite.Create(currentTexture, new Rect(0, 0, currentTexture.width, currentTexture.height), new Vector2(0, 0), 100);
                    currentTexture.Apply();
                }
            }

            AnnotateTarget.enabled = true;
        }

        public Texture2D GetThumbnail(string path)
        {
            // Thumbnails are cached in UIDocsPage.ssDictionary by path, so a cached one is
            // returned at once.
            if (UIDocsPage.ssDictionary.ContainsKey(path))
                return UIDocsPage.ssDictionary[path];

            // On a cache miss the method returns null; outside standalone it also starts a
            // download whose result is cached and handed once to ssLoaded, which is then cleared,
            // while in standalone nothing is loaded.
            if (!GlobalData.Options.IsStandalone)
            {
                HttpResourceManager.GetThumbnail(path).Subscribe(a =>
                {
                    UIDocsPage.ssDictionary[path] = a;
                    ssLoaded?.Invoke(a);
                    ssLoaded = null;
                });
            }
            return null;
        }

        //updates the background with the edited texture
        public IEnumerator ApplyChange(Color[] source, Color[] Origin, int h1, int w1, int h2, int w2)
        {
            // result is sized from Origin, which must hold h1 by w1 screenshot pixels.
            Color[] result = new Color[Origin.Length];

            for (int i = 0; i < h1; i++)
            {
                for (int j = 0; j < w1; j++)
                {
                    // Nearest-neighbour mapping from screenshot pixel to paint pixel using integer
                    // division: with w1 1920 and w2 960, j 101 gives x2 = 96960 / 1920 = 50.
                    int x2 = j * w2 / w1;
                    int y2 = i * h2 / h1;
                    Color origColour = Origin[j + (i * w1)];
                    Color paintColour = source[x2 + (y2 * w2)];
                    // A paint pixel equal to Color.clear lets the screenshot through; Unity's
                    // Color == compares with a small tolerance, so nearly clear paint counts as
                    // well.
                    result[j + (i * w1)] = paintColour == Color.clear ? origColour : paintColour;
                }
            }

            // The loop above runs on a worker thread; SetPixels and Apply must run on Unity's main
            // thread, which is why execution jumps back here.
            yield return Ninja.JumpToUnity;

            currentTexture.SetPixels(result);
            currentTexture.Apply();

            // The merged screenshot is the single value sent to StartAnnotate's subscribers before
            // completion.
            CurrentEditStream.OnNext(currentTexture);
            CurrentEditStream.OnCompleted();
            CurrentEditStream.Dispose();
        }


        string ParseDateTime(DateTime time)
        {
            // Converts to local time and formats it as the day without a leading zero, the
            // abbreviated month name in the current culture, a two-digit year and 24-hour time.
            return time.ToLocalTime().ToString("d MMM yy HH:mm");
        }
    }
}
