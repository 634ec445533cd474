// Stand-in for Battlehub's BoolEditor: a bool member edited with a toggle.
using UnityEngine;
using UnityEngine.UI;

namespace Battlehub.RTEditor
{
    public class BoolEditor : PropertyEditor<bool>
    {
        [SerializeField]
        protected Toggle m_toggle;

        protected override void AwakeOverride()
        {
            base.AwakeOverride();
            if (m_toggle == null) m_toggle = new GameObject("Toggle", typeof(RectTransform)).AddComponent<Toggle>();
        }

        public override void Reload(bool force = false)
        {
            if (m_toggle != null && MemberInfo != null) m_toggle.isOn = GetValue();
        }
    }
}
