// Stand-in for UnityEngine.EventSystems.IEndDragHandler: ExecuteEvents calls OnEndDrag on the components that implement it.
namespace UnityEngine.EventSystems
{
    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
