// Stand-in for UnityEngine.EventSystems.IPointerExitHandler: ExecuteEvents calls OnPointerExit on the components that implement it.
namespace UnityEngine.EventSystems
{
    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
