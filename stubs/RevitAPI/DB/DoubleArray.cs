// Stand-in for the Revit API (Autodesk.Revit.DB): an array of doubles. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class DoubleArray
    {
        private readonly List<double> _items = new List<double>();
        public DoubleArray(IEnumerable<double> values) { _items.AddRange(values); }
        public int Size => _items.Count;
        public double this[int index] => _items[index];
    }
}
