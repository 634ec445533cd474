// Stand-in for UnityEngine.EventSystems.BaseInputModule: turns a device's input into events (no device here).
namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
    }
}
