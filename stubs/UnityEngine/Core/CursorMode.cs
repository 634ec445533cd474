// Stand-in for UnityEngine.CursorMode.
namespace UnityEngine
{
    public enum CursorMode { Auto, ForceSoftware }
}
