// Stand-in for the Revit API (Autodesk.Revit.DB.Visual): a set of assets. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetSet : IEnumerable<Asset>
    {
        private readonly List<Asset> _items;
        public AssetSet(IEnumerable<Asset> items) { _items = items.ToList(); }
        public IEnumerator<Asset> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
