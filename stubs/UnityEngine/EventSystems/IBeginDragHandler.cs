// Stand-in for UnityEngine.EventSystems.IBeginDragHandler: ExecuteEvents calls OnBeginDrag on the components that implement it.
namespace UnityEngine.EventSystems
{
    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }
}
