// Stand-in for the Revit API (Autodesk.Revit.DB): the parameters of an element. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ParameterSet : IEnumerable<Parameter>
    {
        private readonly List<Parameter> _items = new List<Parameter>();
        public bool Insert(Parameter item) { if (_items.Contains(item)) return false; _items.Add(item); return true; }
        public IEnumerator<Parameter> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
