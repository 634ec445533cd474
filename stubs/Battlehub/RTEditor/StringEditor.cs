// Stand-in for Battlehub's StringEditor: a string member edited in an input field.
using TMPro;
using UnityEngine;

namespace Battlehub.RTEditor
{
    public class StringEditor : PropertyEditor<string>
    {
        [SerializeField]
        protected TMP_InputField m_input;

        protected override void AwakeOverride()
        {
            base.AwakeOverride();
            if (m_input == null) m_input = new GameObject("Input", typeof(RectTransform)).AddComponent<TMP_InputField>();
            m_input.onEndEdit.AddListener(v => SetValue(v));
        }

        public override void Reload(bool force = false)
        {
            if (m_input != null && MemberInfo != null) m_input.text = HasMixedValues() ? null : GetValue();
        }
    }
}
