// Stand-in for the Revit API (Autodesk.Revit.DB.Visual): a property holding a list of properties. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyList : AssetProperty
    {
        private readonly List<AssetProperty> _values;
        public AssetPropertyList(string name, IEnumerable<AssetProperty> values) : base(name) { _values = values.ToList(); }
        public IList<AssetProperty> GetValue() => _values.ToList();
    }
}
