using UnityEngine;

namespace WelmeTor.UnityApp
{
    // The teleport preview's figure: its head and body; Resize moves the head by an offset from where the prefab has
    // it and stretches the body to reach it.
    public class PreviewResizer : MonoBehaviour
    {
        public Transform Head;
        public Transform Body;
        private Vector3 _headOriginalLocalPosition;
        private Vector3 _bodyOriginalLocalScale;
        private bool _captured;

        private void Capture()
        {
            if (_captured) return;
            _captured = true;
            _headOriginalLocalPosition = Head != null ? Head.localPosition : Vector3.zero;
            _bodyOriginalLocalScale = Body != null ? Body.localScale : Vector3.one;
        }

        public Vector3 GetHeadOriginalLocalPosition()
        {
            Capture();
            return _headOriginalLocalPosition;
        }

        public void Resize(Vector3 headOffset)
        {
            Capture();
            if (Head != null) Head.localPosition = _headOriginalLocalPosition + headOffset;
            if (Body != null && _headOriginalLocalPosition.y > 0f)
            {
                var stretch = (_headOriginalLocalPosition.y + headOffset.y) / _headOriginalLocalPosition.y;
                Body.localScale = new Vector3(_bodyOriginalLocalScale.x, _bodyOriginalLocalScale.y * stretch, _bodyOriginalLocalScale.z);
            }
        }
    }
}
