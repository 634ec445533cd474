/*
 * Adds an icon, set from hex-encoded text, to an options editor, and lets callers tint its icon
 * and label while toggling its dropdown.
 */
using Battlehub.RTEditor;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.Simulation
{
    public class OptionsEditorWithIcon : OptionsEditor
    {
        [SerializeField]
        TextMeshProUGUI m_icon;

        public void SetIcon(string text)
        {
            m_icon.text = HexCodec.HexToString(text);
        }
        public void SetInteractable(bool interactable, Color c)
        {
            // Children are found by object name, so MainIcon and MainLabel must exist and be
            // active, or FirstOrDefault yields null.
            GetComponentsInChildren<TextMeshProUGUI>().FirstOrDefault(t => t.name == "MainIcon").color = c;
            GetComponentsInChildren<TextMeshProUGUI>().FirstOrDefault(t => t.name == "MainLabel").color = c;
            GetComponentInChildren<TMP_Dropdown>().interactable = interactable;
        }
    }
}
