/*
 * Shows a string binding in a TextMeshPro label and drives the label's alpha from a float binding.
 * Any legacy Text child is converted before the label is looked up, and listening stops in
 * OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

namespace UIFromCode
{
    public class VRUITextBinding : UIViewBase
    {
        [Serializable]
        public class ReactiveStructBindingString : ReactiveStructBinding<string> { }

        [Serializable]
        public class ReactiveStructBindingFloat : ReactiveStructBinding<float> { }

        public ReactiveStructBindingString Value = new ReactiveStructBindingString();
        public ReactiveStructBindingFloat Opacity = new ReactiveStructBindingFloat();

        [HideInInspector]
        public TextMeshProUGUI TextComponent;

        private void Awake()
        {
            RegisterBinding("Value", Value);
            // The same binding is registered under both "Value" and "Text", so either name binds
            // the label.
            RegisterBinding("Text", Value);
            RegisterBinding("Opacity", Opacity);
        }

        private void OnEnable()
        {
            Value.StartToListen(UpdateText);
            Opacity.StartToListen(UpdateOpacity);
            // Without includeInactive, only an active legacy Text child is found and converted.
            Text textObj = GetComponentInChildren<Text>();
            if (textObj != null)
            {
                Util.ConvertToTextMeshPro(textObj);
            }
            TextComponent = GetComponentInChildren<TextMeshProUGUI>();
        }

        private void UpdateText(string x)
        {
            TextComponent.text = x;
        }

        /// <summary>
        /// Replaces only the alpha with the bound value; the label's RGB is kept.
        /// </summary>
        private void UpdateOpacity(float a)
        {
            Color cc = TextComponent.color;
            cc.a = a;
            TextComponent.color = cc;
        }

        private void OnDisable()
        {
            Value.StopListening();
            Opacity.StopListening();
        }
    }
}
