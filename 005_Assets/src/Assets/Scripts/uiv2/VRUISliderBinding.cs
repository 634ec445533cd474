/*
 * Binds a UI Slider two ways to a float binding, and a label to a string binding. With UseScaling,
 * the slider's 0-to-1 position maps through a three-point curve so that positions 0, 0.5 and 1
 * give SliderMin, SliderMiddle and SliderMax. CurveFit3i does the reverse when the bound value
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

namespace UIFromCode
{
    public class VRUISliderBinding : UIViewBase
    {
        [Serializable]
        public class ReactiveStructBindingBool : ReactiveStructBinding<bool> { }

        [Serializable]
        public class ReactiveStructBindingFloat : ReactiveStructBinding<float> { }

        [Serializable]
        public class ReactiveStructBindingString : ReactiveStructBinding<string> { }

        public Slider Slider;
        public ReactiveStructBindingFloat SliderValue = new ReactiveStructBindingFloat();
        public ReactiveStructBindingString Text = new ReactiveStructBindingString();
        public ReactiveStructBindingString Disable = new ReactiveStructBindingString();
        public float SliderMin = -1.0f;
        public float SliderMax = 1.0f;

        public bool UseScaling = false;
        public float SliderMiddle = 0.0f;
        /// <summary>
        /// The last position written from the binding; SliderValueUpdated ignores a change equal to
        /// it, so a pushed value is not written back.
        /// </summary>
        float _valock;

        [HideInInspector]
        public TextMeshProUGUI TextComponent;

        private void Awake()
        {
            RegisterBinding("Value", SliderValue);
            RegisterBinding("Text", Text);
            RegisterBinding("Disable", Disable);
        }

        private void OnEnable()
        {
            Slider.onValueChanged.AddListener(SliderValueUpdated);
            SliderValue.StartToListen(UpdateUISlider);
            TextComponent = GetComponentInChildren<TextMeshProUGUI>();
            Text.StartToListen(str => TextComponent.text = str);
        }

        /// <summary>
        /// Passes through (0,0), (0.5,a) and (1,1): at x = 0.5 it gives 0.5a / 0.5 = a, and with a
        /// = 0.5 it reduces to x.
        /// </summary>
        public static float Curve(float x, float a)
        {
            return (a * x) / (2* (a * x) - a - x + 1);
        }

        /// <summary>
        /// Turns the middle value into a fraction of the range. For example, min -1, middle 0 and
        /// max 1 give a = 0.5, so the mapping is linear from -1 to 1.
        /// </summary>
        public static float CurveFit3(float x, float y0, float y0_5, float y1)
        {
            return Mathf.LerpUnclamped(y0, y1, Curve(x, (y0_5 - y0) / (y1 - y0)));
        }
        /// <summary>
        /// The inverse mapping: it clamps the value into the range, then uses 1 - a, so the middle
        /// value maps back to position 0.5.
        /// </summary>
        public static float CurveFit3i(float x, float y0, float y0_5, float y1)
        {
            return Curve(Mathf.Clamp01((x - y0) / (y1 - y0)), 1-((y0_5 - y0) / (y1 - y0)));
        }

        private void UpdateUISlider(float x)
        {
            x = UseScaling ? CurveFit3i(x, SliderMin, SliderMiddle, SliderMax) : x;
            // A zero range, with SliderMin equal to SliderMax, divides by zero and can yield NaN;
            // such updates are dropped.
            if (float.IsNaN(x))
                return;
            _valock = x;
            Slider.value = x;
        }

        private void SliderValueUpdated(float x)
        {
            if (x.Equals(_valock))
                return;
            x = UseScaling ? CurveFit3(x, SliderMin, SliderMiddle, SliderMax) : x;
            if (float.IsNaN(x))
                return;
            SliderValue.Value = x;
        }

        private void OnDisable()
        {
            SliderValue.StopListening();
            Text.StopListening();
            Slider.onValueChanged.RemoveListener(SliderValueUpdated);
        }
    }
}
