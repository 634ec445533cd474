// Stand-in for the Revit API (Autodesk.Revit.DB): the element that holds a rendering (appearance) asset. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class AppearanceAssetElement : Element
    {
        private Visual.Asset _asset;

        public AppearanceAssetElement(Document document) : base(document) { }

        public Visual.Asset GetRenderingAsset() => _asset;

        public static AppearanceAssetElement Create(Document document, string name, Visual.Asset asset)
        {
            var element = new AppearanceAssetElement(document) { Name = name };
            element._asset = asset;
            return element;
        }
    }
}
