/*
 * Two-way link between a TMP_InputField and the string binding registered as "Value", plus a
 * placeholder binding and tracking of the desktop user's focus. Binding updates are written to the
 * field with _valock set, so the resulting onValueChanged echo isn't written back. Pressing Return
 * when editing ends runs the registered "OnSubmit" action and refocuses the field.
 */
using System;
using UIFromCode;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

namespace WelmeTor.Viewer
{
    public class VRUIInputFieldBinding : UIViewBase
    {
        [Serializable]
        public class ReactiveStructBindingString : ReactiveStructBinding<string> { }

        public ReactiveStructBindingString InputFieldValue = new ReactiveStructBindingString();
        public ReactiveStructBindingString InputFieldPlaceholder = new ReactiveStructBindingString();

        [Serializable]
        public class ReactiveStructBindingBool : ReactiveStructBinding<bool> { }

        public ReactiveStructBindingBool Disable = new ReactiveStructBindingBool();

        public TMP_InputField Inputfield;
        public TextMeshProUGUI PlaceholderText;

        [HideInInspector] public TMPro.TextMeshProUGUI TextComponent;
        /// <summary>
        /// The last value pushed from the binding into the field; the matching onValueChanged echo
        /// is ignored.
        /// </summary>
        private string     _valock;
        private bool       focused;

        private void Awake()
        {
            RegisterBinding("Value", InputFieldValue);
            RegisterBinding("Placeholder", InputFieldPlaceholder);
            RegisterBinding("Disable", Disable);
        }

        private void OnEnable()
        {
            // The character limit is reapplied on every enable.
            Inputfield.characterLimit = 2000;
            Inputfield.onEndEdit.AddListener(CheckSubmit);
            Inputfield.onValueChanged.AddListener(InputValueUpdated);
            InputFieldValue.StartToListen(UpdateInputFieldValue);
            InputFieldPlaceholder.StartToListen(((str) => { PlaceholderText.text = (str); }));

            Text text = GetComponentInChildren<Text>(true);

            if (text != null)
            {
                WelmeTor.UnityApp.VRCGOUtil.ConvertToTextMeshPro(text);
            }

            TextComponent = GetComponentInChildren<TextMeshProUGUI>();
        }

        /// <summary>
        /// onEndEdit also fires on deselect, so submit happens only if Return went down this frame.
        /// </summary>
        private void CheckSubmit(string s)
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                OnSubmit();
            }
        }

        /// <summary>
        /// Runs the "OnSubmit" action with a null argument, then refocuses the field for further
        /// typing.
        /// </summary>
        public void OnSubmit()
        {
            if (_actions["OnSubmit"] != null)
                _actions["OnSubmit"](null);

            Inputfield.ActivateInputField();
            Inputfield.Select();
        }

        private void UpdateInputFieldValue(string x)
        {
            // Set before writing the text, so the onValueChanged call raised by the write is
            // recognised as an echo.
            _valock = x;
            InputFieldValue.Value = x;
            Inputfield.text = x;
        }

        private void InputValueUpdated(string x)
        {
            if (x.Equals(_valock)) { return; }
            // Any edit clears the lock. For example, if the binding sets "a", the user types "ab"
            // and then deletes back to "a", the "a" is still written.
            _valock = null;
            InputFieldValue.Value = x;
        }

        //Keeps the desktop user's list of focused elements in step with the input field's focus.
        private void Update()
        {
            if (focused == Inputfield.isFocused)
            {
                return;
            }

            if (Inputfield.isFocused)
            {
                WelmeTor.UnityApp.DesktopUser.Instance.CurrentFocuses.Add(Inputfield.GetComponent<RectTransform>());
            }
            else
            {
                WelmeTor.UnityApp.DesktopUser.Instance.CurrentFocuses.Remove(Inputfield.GetComponent<RectTransform>());
            }

            // Recorded after updating focus, so the set changes only on transitions.
            focused = Inputfield.isFocused;
        }

        private void OnDisable()
        {
            // This removes every onEndEdit listener, not only CheckSubmit.
            Inputfield.onEndEdit.RemoveAllListeners();
            InputFieldValue.StopListening();
            Inputfield.onValueChanged.RemoveListener(InputValueUpdated);

            // Drops the focus entry so that a disabled field doesn't stay in CurrentFocuses.
            if (focused)
            {
                WelmeTor.UnityApp.DesktopUser.Instance.CurrentFocuses.Remove(Inputfield.GetComponent<RectTransform>());
                focused = false;
            }
        }
    }
}
