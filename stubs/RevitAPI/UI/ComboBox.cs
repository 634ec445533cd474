// Stand-in for the Revit API (Autodesk.Revit.UI): a combo box and its members. Not Autodesk code; written from the add-ins' calls.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.UI
{
    public class ComboBox : RibbonItem
    {
        private readonly List<ComboBoxMember> _members = new List<ComboBoxMember>();

        internal ComboBox(string name) : base(name, name) { }

        public ComboBoxMember Current { get; set; }

        public IList<ComboBoxMember> GetItems() => _members.ToList();

        public ComboBoxMember AddItem(ComboBoxMemberData data)
        {
            var member = (ComboBoxMember)data.CreateItem();
            _members.Add(member);
            if (Current == null) Current = member;
            return member;
        }
    }
}
