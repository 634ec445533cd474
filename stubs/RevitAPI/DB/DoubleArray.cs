// Stand-in for the Revit API (Autodesk.Revit.DB): an array of doubles. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class DoubleArray
    {
        private readonly List<double> _items = new List<double>();
        public DoubleArray() { }
        public DoubleArray(IEnumerable<double> values) { _items.AddRange(values); }
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public double this[int index] { get => _items[index]; set => _items[index] = value; }
        public void Append(double value) => _items.Add(value);
    }
}
