// Stand-in for the Revit API (Autodesk.Revit.DB.Visual): an asset property holding a bool. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyBoolean : AssetProperty
    {
        public AssetPropertyBoolean(string name, bool value) : base(name) { Value = value; }
        public bool Value { get; }
    }
}
