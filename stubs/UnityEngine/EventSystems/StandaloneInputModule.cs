// Stand-in for UnityEngine.EventSystems.StandaloneInputModule: the mouse and keyboard input module (no device here).
namespace UnityEngine.EventSystems
{
    public class StandaloneInputModule : BaseInputModule
    {
    }
}
