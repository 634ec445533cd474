// Stand-in for UnityEngine.WaitForFixedUpdate: resumes a coroutine on the next frame.
namespace UnityEngine
{
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }
}
