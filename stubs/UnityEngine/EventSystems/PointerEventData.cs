// Stand-in for UnityEngine.EventSystems.PointerEventData: a pointer's press, position, movement and drag state.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public bool dragging { get; set; }
        public GameObject pointerPress { get; set; }
        public int clickCount { get; set; }
        public Camera enterEventCamera { get; set; }
    }
}
