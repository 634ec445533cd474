// Stand-in for UnityEngine.EventSystems.BaseInput: the input module's access to Input.
namespace UnityEngine.EventSystems
{
    public class BaseInput : UIBehaviour
    {
    }
}
