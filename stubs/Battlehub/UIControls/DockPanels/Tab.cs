// Stand-in for Battlehub's DockPanels Tab: the header of a docked window.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Battlehub.UIControls.DockPanels
{
    public class Tab : MonoBehaviour
    {
        [SerializeField]
        protected Button m_closeButton;

        public event Action<Tab> Closed;

        public string Text { get; set; }

        /// <summary>Closes the tab (its close button's click).</summary>
        public void Close() { Closed?.Invoke(this); }

        protected virtual void Awake()
        {
            if (m_closeButton == null) m_closeButton = new GameObject("Close", typeof(RectTransform)).AddComponent<Button>();
            m_closeButton.onClick.AddListener(Close);
        }

        protected virtual void Start() { }

        protected virtual void OnEnable() { }

        protected virtual void OnDisable() { }

        protected virtual void OnDestroy() { }
    }
}
