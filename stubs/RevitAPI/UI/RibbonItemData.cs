// Stand-in for the Revit API (Autodesk.Revit.UI): what a ribbon item is created from. Not Autodesk code; written from the add-ins' calls.

namespace Autodesk.Revit.UI
{
    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }
        public string Name { get; }
        public string Text { get; set; }
        internal abstract RibbonItem CreateItem();
    }
}
