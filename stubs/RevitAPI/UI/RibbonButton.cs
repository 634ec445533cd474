// Stand-in for the Revit API (Autodesk.Revit.UI): a ribbon button with its images. Not Autodesk code; written from the add-ins' calls.

namespace Autodesk.Revit.UI
{
    public class RibbonButton : RibbonItem
    {
        internal RibbonButton(string name, string text) : base(name, text) { }

        public System.Windows.Media.ImageSource LargeImage { get; set; }
    }
}
