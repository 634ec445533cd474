// Stand-in for the Revit API (Autodesk.Revit.DB.Visual): an asset property holding a double. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyDouble : AssetProperty
    {
        public AssetPropertyDouble(string name, double value) : base(name) { Value = value; }
        public double Value { get; }
    }
}
