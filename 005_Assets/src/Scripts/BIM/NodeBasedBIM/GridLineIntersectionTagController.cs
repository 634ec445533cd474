using TMPro;
using UnityEngine;

namespace WelmeTor.UnityApp
{
    // A grid line's name tag (at its ends), and the one tag that names the grid intersection under the pointer
    // (Toggle). The tag faces the camera it is set up for.
    public class GridLineIntersectionTagController : MonoBehaviour
    {
        private static GridLineIntersectionTagController _intersectionTag;
        public string Text { get; private set; }
        public Camera FacingCamera { get; private set; }

        private void Awake()
        {
            if (_intersectionTag == null) _intersectionTag = this;
        }

        public void SetUp(string text, Vector3 position, bool visible, bool isKB, Camera facingCamera)
        {
            Text = text;
            FacingCamera = facingCamera;
            transform.position = position;
            var label = GetComponentInChildren<TMP_Text>();
            if (label != null) label.text = text;
            gameObject.SetActive(visible);
        }

        public static void Toggle(string text, Vector3 position, bool visible, bool isKB, Camera facingCamera)
        {
            if (_intersectionTag == null) return;
            _intersectionTag.SetUp(text, position, visible, isKB, facingCamera);
        }
    }
}
