// Stand-in for the Revit API (Autodesk.Revit.DB): an RGB colour (0..255). Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Color
    {
        public static Color InvalidColorValue => new Color(0, 0, 0) { IsValid = false };

        public Color(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public bool IsValid { get; private set; } = true;
    }
}
