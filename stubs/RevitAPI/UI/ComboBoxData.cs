// Stand-in for the Revit API (Autodesk.Revit.UI): a combo box. Not Autodesk code; written from the add-ins' calls.

namespace Autodesk.Revit.UI
{
    public class ComboBoxData : RibbonItemData
    {
        public ComboBoxData(string name) : base(name) { }
        internal override RibbonItem CreateItem() => new ComboBox(Name);
    }
}
