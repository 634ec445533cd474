/*
 * Adds an icon label to a string property editor: initialisation runs the base setup first, then
 * fills the icon from a hex string.
 */
using Battlehub.RTEditor;
using System;
using System.Reflection;
using TMPro;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    public class StringEditorWithIcon : StringEditor
    {
        [SerializeField]
        TextMeshProUGUI m_icon;

        public void InitWithIcon(object[]  targets,
                                 object[]  accessors,
                                 MemberInfo memberInfo,
                                 Action<object, object> eraseTargetCallback,
                                 string label = null,
                                 string icon  = null)
        {
            InitOverride(targets, accessors, memberInfo, eraseTargetCallback, label);
            
            // A null, empty or whitespace icon leaves the icon label's existing text untouched.
            if(!string.IsNullOrWhiteSpace(icon))
            {
                m_icon.text = HexCodec.HexToString(icon);
            }
        }
    }
}
