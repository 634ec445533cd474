/*
 * Drives a type picker with a label, a coloured tag image and a dropdown of type entries. Start
 * runs only for the local user's UI and records the instance as the keyboard or XR hub. With no
 * backend, the entries come from the IssueType enum. With a backend, they come from
 * HubColorManager's type lists once the colour data is ready, signalled by OnColorLoadedType. A
 * selection stores the entry's name and ID, refreshes the label from the ID and, for the XR hub,
 * regenerates the editor's VR text. Opening the dropdown pushes it onto the keyboard layer stack
 * with EditTag as the close action.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.UI
{
    /// <summary>
    /// Primary purpose is UI related to editing a tag
    /// </summary>
    public class TagInputController : MonoBehaviour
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
        /// Set in Start; a click handler compares against VRVersionHub to decide whether the VR
        /// editor text must be regenerated.
        /// </summary>
        public static TagInputController KBVersionHub;
        public static TagInputController VRVersionHub;

        /// <summary>
        /// InitiateWelmeTor invokes this and then sets ColorLoadedType, so handlers already waiting
        /// run, and later Starts see the flag as set.
        /// </summary>
        public static Action OnColorLoadedType;
        public static bool ColorLoadedType;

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

            // No backend builds the enum-based list now; otherwise the list is built now only when
            // the colour data is loaded and the connection has not failed.
            if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
            {
                InitiateWelmeTor();
            }
            else
            {
                if (ColorLoadedType && !HttpClientHub.Instance.RXFailedToConnect.Value)
                {
                    InitiateHubTypes();
                }
                else
                {
                    // Both remaining branches add InitiateHubTypes, so the list waits for the next
                    // invocation of the delegate.
                    if (!HttpClientHub.Instance.RXFailedToConnect.Value)
                    {
                        if (!ColorLoadedType)
                        {
                            OnColorLoadedType += InitiateHubTypes;
                        }
                    }
                    else
                    {
                        OnColorLoadedType += InitiateHubTypes;
                    }                   
                }
            }
            // The toggle pushes the dropdown as a new keyboard layer, so a click outside it or
            // Escape runs EditTag and hides it.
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

        /// <summary>
        /// Builds one entry per backend type, using the parallel TYPE_ID and TYPE_COLOR lists.
        /// </summary>
        void InitiateType()
        {
            ContentSizeFitter scrollview = tagScrollview.GetComponentInChildren<ContentSizeFitter>();
            for (int i = 0; i < HubColorManager.TYPE_LIST.Count; i++)
            {
                GameObject newTagSelect = Instantiate(tagSelectionItemPrefab, Vector3.zero, Quaternion.identity);

                // The label uses the prefixed form of the type name, the same form
                // UpdateTextboxType displays and SetUpAs filters by.
                string buttonName = HubColorManager.GetStringTypeWPrefix(HubColorManager.TYPE_ID[i]);
                newTagSelect.GetComponentInChildren<Text>().text = buttonName.ToString();
                newTagSelect.GetComponentInChildren<Text>().color = HubColorManager.TYPE_COLOR[i];
                newTagSelect.transform.GetChild(0).GetComponent<Image>().color = HubColorManager.TYPE_COLOR[i];

                newTagSelect.transform.SetParent(scrollview.transform, false);

                string id = HubColorManager.TYPE_ID[i];
                newTagSelect.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ =>
                {
                    currentTag = buttonName;
                    currentID = id;
                    UpdateTextboxType();
                    tagDropdown.SetActive(false);
                    // Only the XR instance triggers regeneration of the editor's VR text after a
                    // selection.
                    if (this == VRVersionHub)
                    {
                        UIHubDocumentEditor.VRVersion.InitGeneratedVRText();
                    }
                }).AddTo(this);
            }

            tagDropdown.SetActive(false);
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
        /// Hides all entries, then shows the first entry whose label equals each listed name; names
        /// without a matching entry are skipped.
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
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds entries from IssueType names, colouring each from COLOR_CODE at the same index.
        /// </summary>
        void InitiateWelmeTor()
        {
            ContentSizeFitter scrollview = tagScrollview.GetComponentInChildren<ContentSizeFitter>();
            // The loop stops one short of the name count; for example, five names give entries for
            // values 0 to 3.
            for (int i = 0; i < Enum.GetNames(typeof(IssueType)).Length - 1; i++)
            {
                GameObject newTagSelect = Instantiate(tagSelectionItemPrefab, Vector3.zero, Quaternion.identity);

                // The loop index is cast straight to IssueType, so the entries follow the enum's
                // numeric values from zero.
                IssueType buttonName = (IssueType)i;
                newTagSelect.GetComponentInChildren<Text>().text = buttonName.ToString();
                newTagSelect.GetComponentInChildren<Text>().color = HubColorManager.COLOR_CODE[i];
                newTagSelect.transform.GetChild(0).GetComponent<Image>().color = HubColorManager.COLOR_CODE[i];

                newTagSelect.transform.SetParent(scrollview.transform, false);

                newTagSelect.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ =>
                {
                    // Here the tag and the ID are both the enum name.
                    currentTag = buttonName.ToString();
                    currentID = buttonName.ToString();
                    UpdateTextboxType();
                    tagDropdown.SetActive(false);

                    if (this == VRVersionHub)
                    {
                        UIHubDocumentEditor.VRVersion.InitGeneratedVRText();
                    }
                }).AddTo(this);
            }

            tagDropdown.SetActive(false);

            // The delegate is invoked before the flag is set, and the default tag is chosen only
            // after the entries exist.
            OnColorLoadedType?.Invoke();
            ColorLoadedType = true;

            InstatiateTag();
        }

        /// <summary>
        /// The list must be built before InstatiateTag picks index 0; the final refresh repeats the
        /// one InstatiateTag already does.
        /// </summary>
        public void InitiateHubTypes()
        {
            InitiateType();
            InstatiateTag();
            UpdateTextboxType();
        }

        /// <summary>
        /// Defines Tag interface
        /// </summary>
        /// <param name="tag"></param>
        public void SetUpAs(string tag)
        {
            // The ID and label update for every backend; the code below runs only for the one
            // backend compared against.
            currentID = tag;
            UpdateTextboxType();

            if (HttpClientHub.Instance.BackEndID != HubStrings.BIM360)
            {
                return;
            }

            for (int i = 0; i < HubColorManager.TYPE_ID.Count; i++)
            {
                if (HubColorManager.TYPE_ID[i] == tag)
                {
                    // If no ID matches, currentTag keeps its old value.
                    currentTag = HubColorManager.TYPE_LIST[i];
                    break;
                }
            }

            // The filter names come back already prefixed, so they compare equal to the entry
            // labels set in InitiateType.
            OnlyActiveTypeDropdown(HubColorManager.GetListOfSubTypeWithPrefix(tag));
            UpdateTextboxType();
            tagDropdown.SetActive(false);
        }

        void UpdateTextboxType()
        {
            // The label is derived from currentID, not currentTag, so currentTag does not affect
            // what is displayed.
            tagDisplay.text = HubColorManager.GetStringTypeWPrefix(currentID); //gets the name with type
            Color color = HubColorManager.GetColorType(currentID);
            tagDisplay.color = color;
            tagDisplayTag.GetComponent<Image>().color = color;
        }

        /// <summary>
        /// With no backend, IssueType.None's name serves as both the default value and the default
        /// ID; otherwise the first type list entry is used, which requires a non-empty list.
        /// </summary>
        public string GetDefaultValueType()
        {
            if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
            {
                return IssueType.None.ToString();
            }
            else
            {
                return HubColorManager.TYPE_LIST[0];
            }
        }

        public string GetDefaultIDType()
        {
            if (HttpClientHub.Instance.BackEndID == HubStrings.NONE)
            {
                return IssueType.None.ToString();
            }
            else
            {
                return HubColorManager.TYPE_ID[0];
            }
        }

        public void InstatiateTag()
        {
            currentTag = GetDefaultValueType();
            currentID = GetDefaultIDType();
            UpdateTextboxType();
            tagDropdown.SetActive(false);
        }

        public void EditTag()
        {
            UpdateTextboxType();
            tagDropdown.SetActive(false);
        }
    }
}
