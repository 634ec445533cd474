// Stand-in for the Revit API (Autodesk.Revit.DB.Visual): an asset property holding a DateTime. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyTime : AssetProperty
    {
        public AssetPropertyTime(string name, DateTime value) : base(name) { Value = value; }
        public DateTime Value { get; }
    }
}
