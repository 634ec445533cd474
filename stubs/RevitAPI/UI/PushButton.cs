// Stand-in for the Revit API (Autodesk.Revit.UI): a push button. Not Autodesk code; written from the add-ins' calls.

namespace Autodesk.Revit.UI
{
    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data.Name, data.Text)
        {
            ClassName = data.ClassName;
            AssemblyName = data.AssemblyName;
            AvailabilityClassName = data.AvailabilityClassName;
            ToolTip = data.ToolTip;
        }

        public string ClassName { get; }
        public string AssemblyName { get; }
        public string AvailabilityClassName { get; set; }
    }
}
