// Stand-in for UnityEngine.EventSystems.IPointerDownHandler: ExecuteEvents calls OnPointerDown on the components that implement it.
namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }
}
