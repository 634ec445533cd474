// Stand-in for the Revit API (Autodesk.Revit.DB.Visual): an asset property holding a int. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyEnum : AssetProperty
    {
        public AssetPropertyEnum(string name, int value) : base(name) { Value = value; }
        public int Value { get; }
    }
}
