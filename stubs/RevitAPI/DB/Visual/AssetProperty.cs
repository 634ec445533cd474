// Stand-in for the Revit API (Autodesk.Revit.DB.Visual): a property of a rendering asset, with its connected assets. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetProperty
    {
        private readonly List<AssetProperty> _connected = new List<AssetProperty>();

        public AssetProperty(string name) { Name = name; }

        public string Name { get; }

        public IList<AssetProperty> GetAllConnectedProperties() => _connected.ToList();

        /// <summary>Stand-in: connects an asset (a bitmap, a pattern...) to this property.</summary>
        public void AddConnectedAsset(Asset asset) => _connected.Add(asset);
    }
}
