// Stand-in for the Revit API (Autodesk.Revit.DB.Visual): an asset property holding a float. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyFloat : AssetProperty
    {
        public AssetPropertyFloat(string name, float value) : base(name) { Value = value; }
        public float Value { get; }
    }
}
