// Stand-in for the Revit API (Autodesk.Revit.ApplicationServices): the application: open documents, the material library's assets, events. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        internal readonly List<Document> Documents = new List<Document>();

        /// <summary>Stand-in: the appearance assets of the material library.</summary>
        public List<Asset> LibraryAssets { get; } = new List<Asset>();

        public AssetSet get_Assets(AssetType assetType) => new AssetSet(assetType == AssetType.Appearance ? LibraryAssets : new List<Asset>());

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        internal void RaiseProgressChanged(ProgressChangedEventArgs e) => ProgressChanged?.Invoke(this, e);
        internal void RaiseDocumentChanged(DocumentChangedEventArgs e) => DocumentChanged?.Invoke(this, e);
    }
}
