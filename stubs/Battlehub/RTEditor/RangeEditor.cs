// Stand-in for Battlehub's RangeEditor: a float between Min and Max, edited with a slider and an input field; the
// value is kept in the range.
using UnityEngine;

namespace Battlehub.RTEditor
{
    public class RangeEditor : FloatEditor
    {
        [SerializeField]
        private SliderOverride m_slider;

        private bool updatingSlider;

        public float Min = 0f;
        public float Max = 1f;

        protected override void AwakeOverride()
        {
            if (m_slider == null) m_slider = new GameObject("Slider", typeof(RectTransform)).AddComponent<SliderOverride>();
            base.AwakeOverride();
            m_slider.onValueChanged.AddListener(v => { if (!updatingSlider) SetValue(v); });
        }

        public override void SetValue(float value, int index = -1) { base.SetValue(Mathf.Clamp(value, Min, Max), index); }

        protected override void SetInputField(float value)
        {
            base.SetInputField(value);
            if (m_slider == null) return;
            updatingSlider = true;
            m_slider.minValue = Min;
            m_slider.maxValue = Max;
            m_slider.SetValueWithoutNotify(value);
            updatingSlider = false;
        }
    }
}
