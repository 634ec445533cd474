// Stand-in for the Revit API (Autodesk.Revit.DB.Visual): a property that only refers to its connected assets. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyReference : AssetProperty
    {
        public AssetPropertyReference(string name) : base(name) { }
    }
}
