// Stand-in for the Input System's InputAction and the context its callbacks get.
namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public InputAction(string name = null) { this.name = name; }

        public string name { get; }

        public struct CallbackContext
        {
            public InputAction action { get; set; }
        }
    }
}
