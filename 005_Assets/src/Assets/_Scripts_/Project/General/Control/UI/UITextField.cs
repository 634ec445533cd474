/*
 * Shows a key label next to an editable value box and exposes both through IUIKeyValueField; the
 * setters return this so calls can be chained.
 */
using TMPro;
using UnityEngine;

namespace WelmeTor.UnityApp.UI
{
    public class UITextField : MonoBehaviour, IUIKeyValueField
    {
        public TextMeshProUGUI key;
        public TMP_InputField value;

        public string GetKey() => key.text;
        public string GetValue() => value.text;

        public IUIKeyValueField SetKey(string key)
        {
            this.key.text = key;
            return this;
        }

        public IUIKeyValueField SetValue(object value)
        {
            // The value becomes text through ToString, so value must not be null.
            this.value.text = value.ToString();
            return this;
        }

        public IUIKeyValueField SetMutable(bool mutable)
        {
            value.interactable = mutable;
            return this;
        }
    }
}
