/*
 * Extends the range editor with a text icon whose glyph arrives as a hex string and is decoded by
 * HexCodec, set either separately or during initialization.
 */
using Battlehub.RTEditor;
using TMPro;
using UnityEngine;
using WelmeTor.UnityApp;
using WelmeTor.UnityApp.Simulation;
using System.Reflection;

namespace WelmeTor.UnityApp.Simulation
{
    public class RangeEditorWithIcon : RangeEditor
    {
        [SerializeField]
        private TextMeshProUGUI m_icon;

        public void SetIcon(string iconHex)
        {
            m_icon.text = HexCodec.HexToString(iconHex);
        }

        public void InitWithIcon(object[] targets, object[] accessors, MemberInfo memberInfo, System.Action<object, object> eraseTargetCallback, string label = null, string iconHex = null)
        {
            base.InitOverride(targets, accessors, memberInfo, eraseTargetCallback, label);
            // A null, empty or whitespace icon value leaves the current icon text unchanged
            // instead of clearing it.
            if (!string.IsNullOrWhiteSpace(iconHex))
            {
                m_icon.text = HexCodec.HexToString(iconHex);
            }
        }

        public RangeEditorWithIcon()
        {
        }
    }
}
