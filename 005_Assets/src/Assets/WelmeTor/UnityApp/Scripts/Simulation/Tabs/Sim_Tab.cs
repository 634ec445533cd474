/*
 * Dock-panel tab that can tie its close button to a parent Toggle and exposes the text of its icon
 * label. Start wires the close button so that closing the tab switches parentToggle off. The
 * protected virtual hooks each rerun the base Start and add one more close-button listener that
 * sets the toggle on or off. Every icon accessor reads or writes the same TextMeshPro label and
 * does nothing when that label is unassigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.Simulation
{
    public class Sim_Tab : Battlehub.UIControls.DockPanels.Tab
    {
        /// <summary>
        /// Hidden from the Inspector; while it is null, Start and the hooks add no close-button
        /// listener.
        /// </summary>
        [HideInInspector]
        public Toggle parentToggle;
        [SerializeField] protected TextMeshProUGUI m_codeIcon;
        /// <summary>
        /// base.Start runs the inherited tab setup before the extra listener is attached.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            if (parentToggle != null)
            { m_closeButton.onClick.AddListener(() => parentToggle.isOn = false); }
        }

        /// <summary>
        /// Each call adds another listener without removing earlier ones. After Start and this hook
        /// have both run, a click first sets the toggle off and then on, and because listeners run
        /// in the order they were added, the toggle ends on.
        /// </summary>
        protected virtual void OnOpenShowParent()
        {
            base.Start();
            if (parentToggle != null)
            { m_closeButton.onClick.AddListener(() => parentToggle.isOn = true); }
        }
        /// <summary>
        /// Has the same wiring as Start, so calling it after Start registers a second listener and
        /// a click sets isOn to false twice.
        /// </summary>
        protected virtual void OnOpenHideParent()
        {
            base.Start();
            if (parentToggle != null)
            { m_closeButton.onClick.AddListener(() => parentToggle.isOn = false); }
        }
        /// <summary>
        /// Same body as OnOpenShowParent: reruns base.Start and adds a listener that turns the
        /// toggle on.
        /// </summary>
        protected virtual void OnFocusShowParent()
        {
            base.Start();
            if (parentToggle != null)
            { m_closeButton.onClick.AddListener(() => parentToggle.isOn = true); }
        }
        protected virtual void OnSelectShowParent()
        {
            base.Start();
            if (parentToggle != null)
            { m_closeButton.onClick.AddListener(() => parentToggle.isOn = true); }
        }
        /// <summary>
        /// Same body as OnOpenHideParent: reruns base.Start and adds a listener that turns the
        /// toggle off.
        /// </summary>
        protected virtual void OnDeselectHideParent()
        {
            base.Start();
            if (parentToggle != null)
            { m_closeButton.onClick.AddListener(() => parentToggle.isOn = false); }
        }
        protected virtual void OnEnableShowParent()
        {
            base.Start();
            if (parentToggle != null)
            { m_closeButton.onClick.AddListener(() => parentToggle.isOn = true); }
        }
        /// <summary>
        /// Returns null when no icon label is assigned, and a set is then ignored.
        /// </summary>
        public string IconText
        {
            get { return m_codeIcon != null ? m_codeIcon.text : null; }
            set { if (m_codeIcon != null) m_codeIcon.text = value; }
        }
        /// <summary>
        /// The numbered getters and setters behave exactly like IconText's get and set; the numbers
        /// do not pick different labels, since every one of them targets m_codeIcon.
        /// </summary>
        public string GetIconText5() { return m_codeIcon != null ? m_codeIcon.text : null; }
        public void SetIconText4(string text) { if (m_codeIcon != null) m_codeIcon.text = text; }
        public string GetIconText4() { return m_codeIcon != null ? m_codeIcon.text : null; }
        public string GetIconText1() { return m_codeIcon != null ? m_codeIcon.text : null; }
        public void SetIconText1(string text) { if (m_codeIcon != null) m_codeIcon.text = text; }
        public string GetIconText8() { return m_codeIcon != null ? m_codeIcon.text : null; }
        public void SetIconText3(string text) { if (m_codeIcon != null) m_codeIcon.text = text; }
        public string GetIconText2() { return m_codeIcon != null ? m_codeIcon.text : null; }
        public void SetIconText7(string text) { if (m_codeIcon != null) m_codeIcon.text = text; }
        public string GetIconText3() { return m_codeIcon != null ? m_codeIcon.text : null; }
        public void SetIconText11(string text) { if (m_codeIcon != null) m_codeIcon.text = text; }
        public string GetIconText6() { return m_codeIcon != null ? m_codeIcon.text : null; }
        public void SetIconText5(string text) { if (m_codeIcon != null) m_codeIcon.text = text; }
        public void SetIconText6(string text) { if (m_codeIcon != null) m_codeIcon.text = text; }
        public string GetIconText7() { return m_codeIcon != null ? m_codeIcon.text : null; }
        public void SetIconText12(string text) { if (m_codeIcon != null) m_codeIcon.text = text; }
        public void SetIconText2(string text) { if (m_codeIcon != null) m_codeIcon.text = text; }
        public void SetIconText8(string text) { if (m_codeIcon != null) m_codeIcon.text = text; }
        public void SetIconText9(string text) { if (m_codeIcon != null) m_codeIcon.text = text; }
        public void SetIconText10(string text) { if (m_codeIcon != null) m_codeIcon.text = text; }
    }
}
