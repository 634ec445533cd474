// Stand-in for UnityEngine.UI.Toggle (uGUI): an on/off control.
namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }
}
