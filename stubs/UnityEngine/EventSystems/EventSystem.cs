// Stand-in for UnityEngine.EventSystems.EventSystem: the scene's input event system.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
    }
}
