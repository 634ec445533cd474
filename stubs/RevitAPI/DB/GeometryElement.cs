// Stand-in for the Revit API (Autodesk.Revit.DB): the geometry of an element. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> _items = new List<GeometryObject>();

        /// <summary>Stand-in: the host composes an element's geometry.</summary>
        public void Add(GeometryObject item) => _items.Add(item);

        public IEnumerator<GeometryObject> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        internal override IEnumerable<XYZ> GetPoints(Transform transform) => _items.SelectMany(g => g.GetPoints(transform));

        internal override GeometryObject Transformed(Transform transform) => GetTransformed(transform);

        public GeometryElement GetTransformed(Transform transform)
        {
            var result = new GeometryElement();
            foreach (var item in _items) result.Add(item.Transformed(transform));
            return result;
        }
    }
}
