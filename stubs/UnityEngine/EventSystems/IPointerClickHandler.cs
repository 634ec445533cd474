// Stand-in for UnityEngine.EventSystems.IPointerClickHandler: ExecuteEvents calls OnPointerClick on the components that implement it.
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
