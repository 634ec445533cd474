// Stand-in for the Revit API (Autodesk.Revit.UI): a member of a combo box. Not Autodesk code; written from the add-ins' calls.

namespace Autodesk.Revit.UI
{
    public class ComboBoxMemberData : RibbonItemData
    {
        public ComboBoxMemberData(string name, string text) : base(name) { Text = text; }
        internal override RibbonItem CreateItem() => new ComboBoxMember(Name, Text);
    }
}
