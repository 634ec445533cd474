// Stand-in for the Revit API (Autodesk.Revit.UI): a push button. Not Autodesk code; written from the add-ins' calls.

namespace Autodesk.Revit.UI
{
    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data.Name, data.Text)
        {
            AvailabilityClassName = data.AvailabilityClassName;
        }

        public string AvailabilityClassName { get; set; }
    }
}
