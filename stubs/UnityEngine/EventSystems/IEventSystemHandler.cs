// Stand-in for UnityEngine.EventSystems.IEventSystemHandler: the base of the handlers that ExecuteEvents calls.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
}
