/*
 * Shows a localized message on a canvas and hides it after a delay: Show localizes the label and
 * header, fills the text fields, turns the canvas on and starts a coroutine that turns it off
 * after hideTime seconds.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.Simulation {
    public class MessageManager : MonoBehaviour {
        /// <summary>
        /// Set in Awake, so the instance that wakes last is the one this field holds.
        /// </summary>
        public static MessageManager Instance;
        public GameObject canvas;
        public TextMeshProUGUI header;
        public TextMeshProUGUI label;
        public int warpLimit;

        public LayoutElement layoutElement;
        public float hideTime;

        void Awake() {
            Instance = this;
        }

        IEnumerator HideAfterSecond() {
            yield return new WaitForSeconds(hideTime);
            canvas.SetActive(false);
        }

        void SetMessageField(string label, string header = "") {
            // A null or empty header hides its text object, so only the label shows.
            this.header.gameObject.SetActive(!string.IsNullOrEmpty(header));
            this.label.text = label;
            this.header.text = header;
        }

        public void Show(string label, string header = "", LogSeverity type = LogSeverity.Normal) {
            SetMessageField(LocalizationExtensions.Localize(label, null), LocalizationExtensions.Localize(header, null));
            canvas.SetActive(true);
            StartCoroutine(HideAfterSecond());
        }
    }
}
