// Stand-in for UnityEngine.EventSystems.IPointerEnterHandler: ExecuteEvents calls OnPointerEnter on the components that implement it.
namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }
}
