// Stand-in for the Revit API (Autodesk.Revit.UI): an item of a ribbon panel. Not Autodesk code; written from the add-ins' calls.

namespace Autodesk.Revit.UI
{
    public class RibbonItem
    {
        private ContextualHelp _help;

        internal RibbonItem(string name, string text)
        {
            Name = name;
            ItemText = text;
        }

        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;

        public void SetContextualHelp(ContextualHelp help) => _help = help;
    }
}
