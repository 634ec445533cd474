// Stand-in for the Revit API (Autodesk.Revit.DB.Visual): kinds of assets. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    public enum AssetType
    {
        Appearance = 4,
        Structural = 5,
        Thermal = 6,
        Content = 7,
    }
}
