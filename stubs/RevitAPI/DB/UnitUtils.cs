// Stand-in for the Revit API (Autodesk.Revit.DB): unit conversion to and from Revit's internal units (feet). Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public static class UnitUtils
    {
        private static double FeetPer(DisplayUnitType unit)
        {
            switch (unit)
            {
                case DisplayUnitType.DUT_METERS: return 1 / 0.3048;
                case DisplayUnitType.DUT_CENTIMETERS: return 1 / 30.48;
                case DisplayUnitType.DUT_MILLIMETERS: return 1 / 304.8;
                case DisplayUnitType.DUT_DECIMAL_INCHES:
                case DisplayUnitType.DUT_FRACTIONAL_INCHES: return 1 / 12.0;
                case DisplayUnitType.DUT_DECIMAL_FEET:
                case DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES: return 1;
                default: throw new Exceptions.ArgumentException("Unsupported display unit " + unit + ".");
            }
        }

        public static double ConvertToInternalUnits(double value, DisplayUnitType unit) => value * FeetPer(unit);
    }
}
