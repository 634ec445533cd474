// Stand-in for Battlehub's FloatEditor: a float member edited in an input field.
using System.Globalization;
using TMPro;
using UnityEngine;

namespace Battlehub.RTEditor
{
    public class FloatEditor : PropertyEditor<float>
    {
        [SerializeField]
        protected TMP_InputField m_input;

        protected override void AwakeOverride()
        {
            base.AwakeOverride();
            if (m_input == null) m_input = new GameObject("Input", typeof(RectTransform)).AddComponent<TMP_InputField>();
            m_input.onEndEdit.AddListener(OnValueChanged);
        }

        public override void Reload(bool force = false)
        {
            if (MemberInfo != null) SetInputField(GetValue());
        }

        protected virtual void SetInputField(float value)
        {
            if (m_input != null) m_input.text = HasMixedValues() ? null : value.ToString(CultureInfo.InvariantCulture);
        }

        protected virtual void OnValueChanged(string value)
        {
            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) SetValue(f);
        }
    }
}
