// Stand-in for UnityEngine.EventSystems.BaseEventData: an event that the event system sends to handlers.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { currentInputModule = eventSystem?.GetComponent<BaseInputModule>(); }

        public BaseInputModule currentInputModule { get; }
        public bool used { get; private set; }

        public void Use() => used = true;
    }
}
