// Stand-in for UnityEngine.UI.InputField (uGUI): a text entry.
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [System.Serializable] public class OnChangeEvent : Events.UnityEvent<string> { }
        [System.Serializable] public class SubmitEvent : Events.UnityEvent<string> { }

        private string m_Text = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public bool isFocused { get; private set; }

        // Setting the text raises onValueChanged; ending the edit raises onEndEdit.
        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }

        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }
        public bool readOnly { get; set; }
    }
}
