// Stand-in for UnityEngine.CursorLockMode.
namespace UnityEngine
{
    public enum CursorLockMode { None, Locked, Confined }
}
