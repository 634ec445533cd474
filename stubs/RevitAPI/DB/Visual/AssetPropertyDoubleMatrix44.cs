// Stand-in for the Revit API (Autodesk.Revit.DB.Visual): a property holding a vector or matrix of doubles. Not Autodesk code; written from the add-ins' calls.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyDoubleMatrix44 : AssetProperty
    {
        public AssetPropertyDoubleMatrix44(string name, params double[] values) : base(name) { Value = new DoubleArray(values); }
        public DoubleArray Value { get; }
    }
}
