// Stand-in for UnityEngine.EventSystems.IDragHandler: ExecuteEvents calls OnDrag on the components that implement it.
namespace UnityEngine.EventSystems
{
    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}
