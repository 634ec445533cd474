// Stand-in for UnityEngine.UI.Toggle (uGUI).
namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
    }
}
