// Stand-in for UnityEngine.KeyCode: the keys that the project's code asks for.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27
    }
}
