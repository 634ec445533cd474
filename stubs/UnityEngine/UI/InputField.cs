// Stand-in for UnityEngine.UI.InputField (uGUI): a text entry.
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public string text { get; set; } = "";
    }
}
