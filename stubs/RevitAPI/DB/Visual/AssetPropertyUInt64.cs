// Stand-in for the Revit API (Autodesk.Revit.DB.Visual): an asset property holding a ulong. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyUInt64 : AssetProperty
    {
        public AssetPropertyUInt64(string name, ulong value) : base(name) { Value = value; }
        public ulong Value { get; }
    }
}
