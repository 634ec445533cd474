// Stand-in for the Revit API (Autodesk.Revit.DB.Visual): an asset property holding a long. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyInt64 : AssetProperty
    {
        public AssetPropertyInt64(string name, long value) : base(name) { Value = value; }
        public long Value { get; }
    }
}
