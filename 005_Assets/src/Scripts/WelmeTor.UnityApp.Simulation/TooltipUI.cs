using TMPro;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    /// <summary>The tooltip box that Sim_Tooltip shows beside a control: its text, shown or hidden.</summary>
    public class TooltipUI : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_text;

        public RectTransform RectTransform => (RectTransform)transform;

        public string Text
        {
            get => m_text != null ? m_text.text : null;
            set { if (m_text != null) m_text.text = value; }
        }

        public void Show() { gameObject.SetActive(true); }

        public void Hide() { gameObject.SetActive(false); }
    }
}
