/*
 * Two-way link between a uGUI Slider and a float binding registered as "Value", with a string
 * binding that sets the label text. When UseScaling is on, bound values go through
 * RenderTools.CurveFit3i before display, and slider values go through RenderTools.CurveFit3 before
 * storing. The endpoints used are SliderMin, SliderMiddle and SliderMax.
 */
using System;
using UIFromCode;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.Viewer
{
    public class VRUISliderBinding : UIViewBase
    {
        [Serializable]
        public class ReactiveStructBindingBool : ReactiveStructBinding<bool> { }

        [Serializable]
        public class ReactiveStructBindingFloat : ReactiveStructBinding<float> { }

        [Serializable]
        public class ReactiveStructBindingString : ReactiveStructBinding<string> { }

        public UnityEngine.UI.Slider Slider;

        public ReactiveStructBindingFloat SliderValue = new ReactiveStructBindingFloat();
        public ReactiveStructBindingString Text = new ReactiveStructBindingString();
        public ReactiveStructBindingString Disable = new ReactiveStructBindingString();
        public float SliderMin = -1;
        public float SliderMax = 1;
        public bool UseScaling;
        public float SliderMiddle;
        /// <summary>
        /// The last value written to the slider; the matching onValueChanged echo is ignored.
        /// </summary>
        private float _valock;
        [HideInInspector] public TMPro.TextMeshProUGUI TextComponent;
        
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
            Text.StartToListen(((str) => { TextComponent.text = (str);}));
        }

        /// <summary>
        /// Stores the value after mapping, since the slider itself holds that mapped value.
        /// </summary>
        private void UpdateUISlider(float x)
        {
            x = !UseScaling ? x : RenderTools.CurveFit3i(x, SliderMin, SliderMiddle, SliderMax);
            _valock = x;
            // Lock set first because the slider raises onValueChanged when its value changes.
            Slider.value = x;
        }

        private void SliderValueUpdated(float x)
        {
            if (x.Equals(_valock)) { return; }
            // A user move is stored in the binding's own units, mapped back with CurveFit3 when
            // scaling.
            SliderValue.Value = !UseScaling ? x : RenderTools.CurveFit3(x, SliderMin, SliderMiddle, SliderMax);
        }

        /// <summary>
        /// Disconnects both directions so that a disabled slider and its binding stop updating each
        /// other.
        /// </summary>
        private void OnDisable()
        {
            SliderValue.StopListening();
            Text.StopListening();
            Slider.onValueChanged.RemoveListener(SliderValueUpdated);
        }
    }
}
