// Stand-in for the Input System's PlayerInput: the component that holds a player's actions.
namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
    }
}
