// Stand-in for UnityEngine.EventSystems.IPointerUpHandler: ExecuteEvents calls OnPointerUp on the components that implement it.
namespace UnityEngine.EventSystems
{
    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}
