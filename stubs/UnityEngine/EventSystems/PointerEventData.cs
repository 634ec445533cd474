// Stand-in for UnityEngine.EventSystems.PointerEventData: a pointer event.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }
    }
}
