// Stand-in for the Revit API (Autodesk.Revit.DB.Visual): a rendering asset. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    public class Asset : AssetProperties
    {
        public Asset(string name, string libraryName = "") : base(name) { LibraryName = libraryName; }
        public string LibraryName { get; }
    }
}
