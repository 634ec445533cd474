// Stand-in for the Revit API (Autodesk.Revit.DB.Visual): a property holding floats. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyFloatArray : AssetProperty
    {
        private readonly List<float> _values;
        public AssetPropertyFloatArray(string name, IEnumerable<float> values) : base(name) { _values = values.ToList(); }
        public IList<float> GetValue() => _values.ToList();
    }
}
