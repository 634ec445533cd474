// Stand-in for the Revit API (Autodesk.Revit.DB.Visual): a property holding a vector or matrix of doubles. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyDoubleArray3d : AssetProperty
    {
        public AssetPropertyDoubleArray3d(string name, params double[] values) : base(name) { Value = new DoubleArray(values); }
        public DoubleArray Value { get; }
        public IList<double> GetValueAsDoubles() => Enumerable.Range(0, Value.Size).Select(i => Value[i]).ToList();
    }
}
