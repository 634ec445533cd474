// Stand-in for the Revit API (Autodesk.Revit.DB.Visual): a distance property with its unit. Not Autodesk code; written from the add-ins' calls.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyDistance : AssetProperty
    {
        public AssetPropertyDistance(string name, double value, DisplayUnitType displayUnitType) : base(name)
        {
            Value = value;
            DisplayUnitType = displayUnitType;
        }

        public double Value { get; }
        public DisplayUnitType DisplayUnitType { get; }
    }
}
