// Stand-in for the Revit API (Autodesk.Revit.DB.Visual): an asset property holding a string. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyString : AssetProperty
    {
        public AssetPropertyString(string name, string value) : base(name) { Value = value; }
        public string Value { get; }
    }
}
