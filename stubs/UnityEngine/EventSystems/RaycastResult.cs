// Stand-in for UnityEngine.EventSystems.RaycastResult: a UI object hit by the pointer.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public float distance { get; set; }
    }
}
