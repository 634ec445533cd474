// Stand-in for UnityEngine.UI.InputField (uGUI).
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
    }
}
