// Stand-in for UnityEngine.Touch: a finger on the touch screen (the player has none).
namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position { get; set; }
        public int fingerId { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }
}
