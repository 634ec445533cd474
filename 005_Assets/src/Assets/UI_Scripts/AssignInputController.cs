/*
 * Holds the assignee chosen for an item, shown as "id <email>" text, in one of two modes picked by
 * the backend ID. Under NONE or WELMETOR the assignee is typed into a free input field and the
 * dropdown button is hidden. Under any other backend a dropdown is built from the parallel
 * HubColorManager.ASSIGN_ID and ASSIGN_EMAIL lists, and the input field is hidden. Only locally
 * owned instances run. Start stores them in the static KBVersion and VRVersion slots, and picks or
 * typed text are written into both so the keyboard and XR panels stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.UI
{
    public class AssignInputController : MonoBehaviour
    {
        public Text tagDisplay;
        public Button tagButton;

        public GameObject tagInputObj;
        public InputField tagInputField;

        public GameObject tagScrollview;
        public GameObject tagDropdown;
        public GameObject tagSelectionItemPrefab;

        /// <summary>
        /// currentAssigned is the assignee value (a list email or typed text); currentName is the
        /// label shown in tagDisplay.
        /// </summary>
        public string currentAssigned = "";
        public string currentName = "";
        /// <summary>
        /// Set by Start of the owned keyboard and XR instances; a later owned instance of the same
        /// kind replaces the earlier one.
        /// </summary>
        public static AssignInputController KBVersion;
        public static AssignInputController VRVersion;

        public static readonly List<string> USER_LIST = new List<string>();

        public static System.Action OnAssigneeLoadedStatus;
        /// <summary>
        /// While false, Start defers the dropdown setup by adding InitiateHubUsers to
        /// OnAssigneeLoadedStatus; this class only subscribes to that delegate.
        /// </summary>
        public static bool AssigneeLoadStatus = false;

        private void Start()
        {
            //Check owner
            if (!UserUIRoot.IsMine(transform))
            {
                // Instances on other users' UI stop here, so they never claim the static slots or
                // build any UI.
                return;
            }

            //Setup owner so they can communicate
            if (UserUIRoot.IsXR(transform))
            {
                VRVersion = this;
            }
            else
            {
                KBVersion = this;
            }

            //Check if they are in WelmeTor (aka not in the Hub)
            if (HttpClientHub.Instance.BackEndID == HubStrings.NONE || HttpClientHub.Instance.BackEndID == HubStrings.WELMETOR)
            {
                // Free-text mode needs no assignee list, so setup runs at once.
                InitiateWelmeTor();
                
            }
            //Check if function can be initiated
            else if (AssigneeLoadStatus && !HttpClientHub.Instance.RXFailedToConnect.Value)
            {
                InitiateHubUsers();
            }
            //Check if its worthwhile to check
            else if (!HttpClientHub.Instance.RXFailedToConnect.Value)
            {
                //Check if its just load issue
                if (!AssigneeLoadStatus)
                {
                    //Register intention
                    OnAssigneeLoadedStatus += InitiateHubUsers;
                }
            }
            else
            {
                //Register intention
                OnAssigneeLoadedStatus += InitiateHubUsers;
            }

        }

        private void InitiateWelmeTor()
        {
            // Appends the user's email to ASSIGN_ID, the same list the dropdown mode reads names
            // from.
            HubColorManager.ASSIGN_ID.Add(HttpClientHub.Instance.UserEmail);

            InstatiateTag();
            UpdateTextbox();

            //Lazy turn of the object
            tagButton.gameObject.SetActive(false);
        }

        private void InitiateHubUsers()
        {
            // Builds the list entries before the defaults are filled in, then hides the free-text
            // input because hub users pick from the list.
            InitiateAssign();
            InstatiateTag();
            UpdateTextbox();

            //Lazy turn of the object
            tagInputObj.SetActive(false);
        }

        /// <summary>
        /// When no ASSIGN_EMAIL entry matches name, currentName keeps its old label while
        /// currentAssigned still takes name.
        /// </summary>
        public void SetUpAs(string name)
        {
            currentAssigned = name;

            for (int i = 0; i < HubColorManager.ASSIGN_EMAIL.Count; i++)
            {
                if (HubColorManager.ASSIGN_EMAIL[i] == name)
                {
                    currentName = HubColorManager.ASSIGN_ID[i] + " <" + HubColorManager.ASSIGN_EMAIL[i] + ">";
                    break;
                }
            }

            UpdateTextbox();
            tagDropdown.SetActive(false);
        }

        /// <summary>
        /// The input field is only written in free-text mode; appending "" turns a null value into
        /// an empty string.
        /// </summary>
        private void UpdateTextbox()
        {
            if (HttpClientHub.Instance.BackEndID == HubStrings.NONE || HttpClientHub.Instance.BackEndID == HubStrings.WELMETOR)
            {
                tagInputField.text = currentAssigned + "";
            }

            tagDisplay.text = currentName + "";
        }

        public string GetDefaultValue()
        {
            if (HttpClientHub.Instance.BackEndID == HubStrings.NONE || HttpClientHub.Instance.BackEndID == HubStrings.WELMETOR)
            {
                return WelmeTor.Integration.Unity.Settings.GetUserEmail();
            }
            else
            {
                return HttpClientHub.Instance.UserEmail;
            }
        }

        /// <summary>
        /// Outside free-text mode, falls back to the first ASSIGN_ID entry when the user's email is
        /// not listed; an empty list makes that index throw.
        /// </summary>
        public string GetDefaultName()
        {
            if (HttpClientHub.Instance.BackEndID == HubStrings.NONE || HttpClientHub.Instance.BackEndID == HubStrings.WELMETOR)
            {
                return User.LocalInstance.UserId;
            }

            for (int i = 0; i < HubColorManager.ASSIGN_EMAIL.Count; i++)
            {
                if (HubColorManager.ASSIGN_EMAIL[i] == HttpClientHub.Instance.UserEmail)
                {
                    return HubColorManager.ASSIGN_ID[i] + " <" + HubColorManager.ASSIGN_EMAIL[i] + ">";
                }
            }

            return HubColorManager.ASSIGN_ID[0];
        }

        /// <summary>
        /// Reads both lists by the same index, so ASSIGN_EMAIL must be at least as long as
        /// ASSIGN_ID. Each entry captures its own label and email. A click writes them into
        /// KBVersion, which must already be set, and into VRVersion when present, then closes this
        /// instance's dropdown.
        /// </summary>
        private void InitiateAssign()
        {
            ContentSizeFitter parentTransform = tagScrollview.GetComponentInChildren<ContentSizeFitter>();

            for (int i = 0; i < HubColorManager.ASSIGN_ID.Count; i++)
            {
                GameObject newTagItem = Instantiate(tagSelectionItemPrefab, Vector3.zero, Quaternion.identity);
                var buttonName = HubColorManager.ASSIGN_ID[i] + " <" + HubColorManager.ASSIGN_EMAIL[i] + ">";
                var buttonValue = HubColorManager.ASSIGN_EMAIL[i];

                newTagItem.GetComponentInChildren<Text>().text = buttonName + "";
                newTagItem.transform.SetParent(parentTransform.transform, false);

                newTagItem.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ => {
                    KBVersion.currentAssigned = buttonValue;
                    KBVersion.currentName = buttonName;

                    KBVersion.UpdateTextbox();

                    if (VRVersion != null)
                    {
                        VRVersion.currentName = buttonName;
                        VRVersion.currentAssigned = buttonValue;

                        VRVersion.UpdateTextbox();
                    }

                    tagDropdown.SetActive(false);
                }).AddTo(this);
            }

            // Toggles the list; on opening it, EditTag is handed to VRUIDropdownManager as the
            // callback.
            tagButton.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ => {
                tagDropdown.SetActive(!tagDropdown.activeSelf);
                if (tagDropdown.activeSelf)
                {
                    VRUIDropdownManager.NewStackKBLayerObj(tagDropdown, EditTag);
                }
            }).AddTo(this);
        }

        public void InstatiateTag()
        {
            currentAssigned = GetDefaultValue();
            currentName = GetDefaultName();

            UpdateTextbox();
            tagDropdown.SetActive(false);
        }

        public void EditTag()
        {
            UpdateTextbox();
            tagDropdown.SetActive(false);
        }

        public void UpdateWordCount(string newString)
        {
            //Updated the editable value, and call update textbox in the function bodies
            if (KBVersion != null)
            {
                KBVersion.currentName = newString.Contains("@") ? newString.Split("@"[0])[0] : newString;
                KBVersion.currentAssigned = newString;
            }

            if (VRVersion != null)
            {
                VRVersion.currentName = newString.Contains("@") ? newString.Split("@"[0])[0] : newString;
                VRVersion.currentAssigned = newString;

                VRVersion.UpdateTextbox();
            }
        }

    }
}
