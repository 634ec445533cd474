// Stand-in for UnityEngine.WaitForEndOfFrame: resumes a coroutine after LateUpdate.
namespace UnityEngine
{
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
