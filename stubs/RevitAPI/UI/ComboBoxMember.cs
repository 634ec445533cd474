// Stand-in for the Revit API (Autodesk.Revit.UI): a member of a combo box. Not Autodesk code; written from the add-ins' calls.

namespace Autodesk.Revit.UI
{
    public class ComboBoxMember : RibbonItem
    {
        internal ComboBoxMember(string name, string text) : base(name, text) { }
    }
}
