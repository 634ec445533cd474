/*
 * Binds a TMP input field two ways to a string binding, fills its placeholder from another
 * binding, and turns end-of-edit key presses into the registered submit or cancel actions. The
 * _valock field stops values pushed from the binding from being written straight back. Update
 * reports focus changes through a static hook, and OnDisable reports the loss of focus.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

namespace UIFromCode
{
    public class VRUIInputFieldBinding : UIViewBase
    {
        [Serializable]
        public class ReactiveStructBindingString : ReactiveStructBinding<string> { }

        [Serializable]
        public class ReactiveStructBindingBool : ReactiveStructBinding<bool> { }

        public TMP_InputField Inputfield;
        public TextMeshProUGUI PlaceholderText;
        public ReactiveStructBindingString InputFieldValue = new ReactiveStructBindingString();
        public ReactiveStructBindingString InputFieldPlaceholder = new ReactiveStructBindingString();
        public ReactiveStructBindingBool Disable = new ReactiveStructBindingBool();

        /// <summary>
        /// Holds the last value pushed from the binding. Setting Inputfield.text fires
        /// onValueChanged, and InputValueUpdated skips a value equal to this one; a user edit
        /// clears it.
        /// </summary>
        private string _valock;

        [HideInInspector]
        public TextMeshProUGUI TextComponent;

        private void Awake()
        {
            RegisterBinding("Value", InputFieldValue);
            RegisterBinding("Placeholder", InputFieldPlaceholder);
            RegisterBinding("Disable", Disable);
        }

        private void OnEnable()
        {
            // Input is capped at 2000 characters on every enable, overriding any Inspector value.
            Inputfield.characterLimit = 2000;
            Inputfield.onEndEdit.AddListener(CheckSubmit);
            Inputfield.onValueChanged.AddListener(InputValueUpdated);
            InputFieldValue.StartToListen(UpdateInputFieldValue);
            InputFieldPlaceholder.StartToListen(str => PlaceholderText.text = str);
            Text textObj = GetComponentInChildren<Text>(true);
            if (textObj != null)
            {
                Util.ConvertToTextMeshPro(textObj);
            }
            TextComponent = GetComponentInChildren<TextMeshProUGUI>();
        }

        /// <summary>
        /// onEndEdit also fires when focus is lost, so the key state in this frame decides what
        /// happens: Return submits, Escape cancels only if an OnCancel action is registered, and
        /// anything else does nothing.
        /// </summary>
        private void CheckSubmit(string s)
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                OnSubmit();
            }
            else if (Input.GetKeyDown(KeyCode.Escape) && _actions.ContainsKey("OnCancel"))
            {
                _actions["OnCancel"](null);
            }
        }

        /// <summary>
        /// Runs the OnSubmit action with a null argument, then refocuses the field so the user can
        /// keep typing.
        /// </summary>
        public void OnSubmit()
        {
            if (_actions["OnSubmit"] != null)
            {
                _actions["OnSubmit"](null);
            }
            Inputfield.ActivateInputField();
            Inputfield.Select();
        }

        private void UpdateInputFieldValue(string x)
        {
            _valock = x;
            InputFieldValue.Value = x;
            Inputfield.text = x;
        }

        private void InputValueUpdated(string x)
        {
            if (x.Equals(_valock))
                return;
            _valock = null;
            InputFieldValue.Value = x;
        }

        /// <summary>
        /// Static hook that receives the field's RectTransform and whether the field just gained or
        /// lost focus; it may stay null.
        /// </summary>
        public static Action<RectTransform, bool> UpdateGlobalFocusState;

        bool focused;

        /// <summary>
        /// Compares against the previous frame's focus, so the hook fires only on a change.
        /// </summary>
        private void Update()
        {
            if (focused != Inputfield.isFocused)
            {
                if (Inputfield.isFocused)
                {
                    UpdateGlobalFocusState?.Invoke(Inputfield.GetComponent<RectTransform>(), true);
                }
                else
                {
                    UpdateGlobalFocusState?.Invoke(Inputfield.GetComponent<RectTransform>(), false);
                }
            }
            focused = Inputfield.isFocused;
        }

        private void OnDisable()
        {
            Inputfield.onEndEdit.RemoveAllListeners();
            InputFieldValue.StopListening();
            Inputfield.onValueChanged.RemoveListener(InputValueUpdated);

            // If the field was focused when disabled, the loss is reported so the receiver does
            // not keep treating it as focused.
            if (focused)
            {
                UpdateGlobalFocusState?.Invoke(Inputfield.GetComponent<RectTransform>(), false);
                focused = false;
            }
        }
    }
}
