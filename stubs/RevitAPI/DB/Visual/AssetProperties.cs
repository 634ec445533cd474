// Stand-in for the Revit API (Autodesk.Revit.DB.Visual): a set of asset properties. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetProperties : AssetProperty
    {
        private readonly List<AssetProperty> _properties = new List<AssetProperty>();

        public AssetProperties(string name) : base(name) { }

        public int Size => _properties.Count;
        public AssetProperty this[int index] => _properties[index];
        public AssetProperty this[string name] => _properties.FirstOrDefault(p => p.Name == name);

        /// <summary>Stand-in: adds a property.</summary>
        public void Add(AssetProperty property) => _properties.Add(property);
    }
}
