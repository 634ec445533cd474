/*
 * Shows a string binding in a TextMeshPro label and sets the label's alpha from a float binding.
 * Legacy Text found under the object is converted to TextMeshPro when the object is enabled.
 */
using System;
using UIFromCode;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.Viewer {
    public class VRUITextBinding : UIViewBase
    {
        [Serializable]
        public class ReactiveStructBindingString : ReactiveStructBinding<string> { }

        [Serializable]
        public class ReactiveStructBindingFloat : ReactiveStructBinding<float> { }

        public ReactiveStructBindingString Value = new ReactiveStructBindingString();
        
        public ReactiveStructBindingFloat Opacity = new ReactiveStructBindingFloat();
        
        [HideInInspector] public TMPro.TextMeshProUGUI TextComponent;


        private void Awake()
        {
            RegisterBinding("Value", Value);
            // The same binding is registered under both names, so either name drives the text.
            RegisterBinding("Text", Value);
            RegisterBinding("Opacity", Opacity);
            
        }

        private void OnEnable()
        {
            Value.StartToListen(UpdateText);
            Opacity.StartToListen(UpdateOpacity);

            // Without the includeInactive flag, only legacy Text on active children is converted.
            Text text = GetComponentInChildren<Text>();

            if (text != null)
            {
                WelmeTor.UnityApp.VRCGOUtil.ConvertToTextMeshPro(text);
            }

            TextComponent = GetComponentInChildren<TextMeshProUGUI>();
        }

        private void UpdateText(string x)
        {
            TextComponent.text = x;
        }

        /// <summary>
        /// Only alpha is replaced; the label's RGB colour is kept.
        /// </summary>
        private void UpdateOpacity(float a)
        {
            Color c = TextComponent.color;
            c.a = a;
            TextComponent.color = c;
        }

        private void OnDisable()
        {
            Value.StopListening();
            Opacity.StopListening();
        }
    }
}
