// Stand-in for Battlehub's OptionsEditor: an int or enum member chosen among named options by index.
using System;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Battlehub.RTEditor
{
    public class OptionsEditor : PropertyEditor<int>
    {
        [SerializeField]
        protected TMP_Dropdown m_input;

        private RangeOptions.Option[] options = new RangeOptions.Option[0];

        public RangeOptions.Option[] Options
        {
            get => options;
            set
            {
                options = value ?? new RangeOptions.Option[0];
                if (m_input == null) m_input = new GameObject("Dropdown", typeof(RectTransform)).AddComponent<TMP_Dropdown>();
                m_input.options = options.Select(o => new TMP_Dropdown.OptionData(o.Text)).ToList();
            }
        }

        /// <summary>The index of the chosen option.</summary>
        public int SelectedIndex { get; private set; }

        public string SelectedText => SelectedIndex >= 0 && SelectedIndex < Options.Length ? Options[SelectedIndex].Text : null;

        /// <summary>Chooses an option by index, as a click in the dropdown does.</summary>
        public void Select(int index)
        {
            if (index < 0 || index >= Options.Length) throw new ArgumentOutOfRangeException(nameof(index));
            SetValue(index);
        }

        public override void Reload(bool force = false)
        {
            if (MemberInfo == null) return;
            object raw = GetRawValue();
            SelectedIndex = raw == null ? -1 : Convert.ToInt32(raw);
            if (m_input != null) m_input.SetValueWithoutNotify(SelectedIndex);
        }
    }
}
