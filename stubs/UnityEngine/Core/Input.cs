// Stand-in for UnityEngine.Input: the player here has no keyboard, so no key is ever pressed.
namespace UnityEngine
{
    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => false;
    }
}
