/*
 * Drives a status picker: a text label and a coloured tag image show the current status, and a
 * button toggles a dropdown of selectable status entries. Start runs only for the local user's UI
 * and registers the instance in a static slot for keyboard or XR mode. It then builds the entries
 * at once or waits for OnColorLoadedStatus to be invoked. Clicking an entry stores its name and ID
 * in currentTag and currentID, refreshes the display and hides the dropdown. Opening the dropdown
 * pushes it onto VRUIDropdownManager's keyboard stack with EditTag as the close action.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.UI
{
    public class StatusInputController : MonoBehaviour
    {
        [SerializeField]
        public Text tagDisplay;
        [SerializeField]
        public GameObject tagDisplayTag;
        [SerializeField]
        public Button tagButton;
        [SerializeField]
        public GameObject tagScrollview;
        [SerializeField]
        public GameObject tagDropdown;
        [SerializeField]
        public GameObject tagSelectionItemPrefab;
        [NonSerialized]
        public string currentTag = "";
        [NonSerialized]
        public string currentID = "";
        /// <summary>
        /// The local user's keyboard-mode and XR-mode instances assign themselves here in Start, so
        /// the last instance started in each mode is the one held.
        /// </summary>
        public static StatusInputController KBVersionHub;
        public static StatusInputController VRVersionHub;

        /// <summary>
        /// Start adds InitiateHubStatuses to this delegate whenever it cannot build the list
        /// immediately; ColorLoadedStatus tells later instances whether the data is already there.
        /// </summary>
        public static Action OnColorLoadedStatus;
        public static bool ColorLoadedStatus;

        void Start()
        {
            if (!UserUIRoot.IsMine(transform))
            {
                return;
            }

            if (UserUIRoot.IsXR(transform))
            {
                VRVersionHub = this;
            }
            else
            {
                KBVersionHub = this;
            }

            // Runs before any entry exists, so the label shows the initial empty currentTag.
            UpdateTextboxStatus();

            // With no backend selected the entries are built straight away; with a backend they
            // are built now only if colours are loaded and the connection has not failed.
            if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
            {
                InitiateWelmeTor();
            }
            else
            {
                if (ColorLoadedStatus && !HttpClientHub.Instance.RXFailedToConnect.Value)
                {
                    InitiateHubStatuses();
                }
                else
                {
                    // Both remaining branches add the same handler, so in every case that does not
                    // build immediately the list appears only when the delegate is invoked.
                    if (!HttpClientHub.Instance.RXFailedToConnect.Value)
                    {
                        if (!ColorLoadedStatus)
                        {
                            OnColorLoadedStatus += InitiateHubStatuses;      
                        }
                    }
                    else //should activate only if not connected to a hub
                    {
                        OnColorLoadedStatus += InitiateHubStatuses;
                    }
                }
            }
            // Subscriptions made with AddTo(this) are disposed together with this component's
            // GameObject.
            tagButton.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ =>
            {
                tagDropdown.SetActive(!tagDropdown.activeSelf);
                if (tagDropdown.activeSelf)
                {
                    VRUIDropdownManager.NewStackKBLayerObj(tagDropdown, EditTag);
                }
            }
            ).AddTo(this);
        }

        void InitiateHubStatuses()
        {
            UpdateTextboxStatus();
            InitiateStatus();
            InstatiateTagStatus();
        }

        void InitiateWelmeTor()
        {
            UpdateTextboxStatus();
            InitiateStatus();
            InstatiateTagStatus();
        }

        /// <summary>
        /// Does not call edit tag, this needs to be called after for save related events
        /// </summary>
        public void SetUpAs(string status, List<string> listOfStatusID)
        {
            // STATUS_ID, STATUS_LIST and STATUS_COLOR are read as parallel lists sharing one
            // index. If no ID matches, currentTag keeps its previous value while currentID still
            // changes below.
            for (int i = 0; i < HubColorManager.STATUS_ID.Count; i++)
            {
                if (HubColorManager.STATUS_ID[i] == status)
                {
                    currentTag = HubColorManager.STATUS_LIST[i];
                    break;
                }
            }
            currentID = status;
            
            UpdateTextboxStatus();
            tagDropdown.SetActive(false);

            // An empty list returns here, leaving every entry's visibility and the button's
            // interactability as they were.
            if (listOfStatusID.Count == 0)
            {
                return;
            }
            tagButton.interactable = true;
            List<string> listOfStatusAsString = new List<string>();
            // IDs are turned into display strings because OnlyActiveTypeDropdown matches on each
            // entry's Text rather than on IDs.
            foreach (string id in listOfStatusID)
            {
                listOfStatusAsString.Add(HubColorManager.GetStringStatus(id));
            }
            OnlyActiveTypeDropdown(listOfStatusAsString);
            UpdateTextboxStatus();
        }

        public void ResetTypeDropdown()
        {
            ContentSizeFitter scrollview = tagScrollview.GetComponentInChildren<ContentSizeFitter>();
            foreach (Transform child in scrollview.transform)
            {
                child.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Hides every entry, then shows those whose label equals a listed name. For example, with
        /// entries "Open" and "Closed" and a list of ["Open"], only "Open" stays visible; names
        /// with no matching entry are ignored.
        /// </summary>
        public void OnlyActiveTypeDropdown(List<string> listOfActive)
        {
            ContentSizeFitter scrollview = tagScrollview.GetComponentInChildren<ContentSizeFitter>();
            foreach (Transform child in scrollview.transform)
            {
                child.gameObject.SetActive(false);
            }
            foreach (string nameOfInterest in listOfActive)
            {
                foreach (Transform child in scrollview.transform)
                {
                    if (child.GetComponentInChildren<Text>().text == nameOfInterest)
                    {
                        child.gameObject.SetActive(true);
                        // Only the first entry with a matching label is shown, so duplicate labels
                        // after it stay hidden.
                        break;
                    }
                }
            }
        }

        void UpdateTextboxStatus()
        {
            tagDisplay.text = currentTag.ToString();
            Color color = HubColorManager.GetColorStatus(currentID);
            tagDisplay.color = color;
            tagDisplayTag.GetComponent<Image>().color = color;
        }

        public string GetDefaultValueStatus()
        {
            return HubColorManager.STATUS_LIST[0];
        }

        public string GetDefaultIDStatus()
        {
            return HubColorManager.STATUS_ID[0];
        }

        /// <summary>
        /// Creates one dropdown entry per status, labelled and coloured from the parallel status
        /// lists.
        /// </summary>
        void InitiateStatus()
        {
            ContentSizeFitter scrollview = tagScrollview.GetComponentInChildren<ContentSizeFitter>();
            for (int i = 0; i < HubColorManager.STATUS_LIST.Count; i++)
            {
                GameObject newTagSelect = Instantiate(tagSelectionItemPrefab, Vector3.zero, Quaternion.identity);

                string buttonName = HubColorManager.STATUS_LIST[i];
                newTagSelect.GetComponentInChildren<Text>().text = buttonName.ToString();
                newTagSelect.GetComponentInChildren<Text>().color = HubColorManager.STATUS_COLOR[i];
                newTagSelect.transform.GetChild(0).GetComponent<Image>().color = HubColorManager.STATUS_COLOR[i];

                // Passing false keeps the prefab's local layout values instead of preserving its
                // world position under the new parent.
                newTagSelect.transform.SetParent(scrollview.transform, false);

                // The name and ID are copied into loop-local variables, so each click handler
                // keeps its own entry's values rather than the loop's final index.
                string id = HubColorManager.STATUS_ID[i];
                newTagSelect.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ =>
                {
                    currentTag = buttonName;
                    currentID = id;
                    UpdateTextboxStatus();
                    tagDropdown.SetActive(false);
                }).AddTo(this);
                tagButton.interactable = true;
            }

            tagDropdown.SetActive(false);
        }

        /// <summary>
        /// Selects the first status as the default, so the status lists must hold at least one
        /// entry.
        /// </summary>
        public void InstatiateTagStatus()
        {
            currentTag = GetDefaultValueStatus();
            currentID = GetDefaultIDStatus();
            UpdateTextboxStatus();
            tagDropdown.SetActive(false);
        }

        /// <summary>
        /// Registered as the dropdown's close action, so closing from outside still refreshes the
        /// label and colour.
        /// </summary>
        public void EditTag()
        {
            UpdateTextboxStatus();
            tagDropdown.SetActive(false);
        }
    }
}
