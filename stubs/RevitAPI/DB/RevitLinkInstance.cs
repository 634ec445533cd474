// Stand-in for the Revit API (Autodesk.Revit.DB): an instance of a linked Revit document. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class RevitLinkInstance : Element
    {
        private readonly Document _linkDocument;

        public RevitLinkInstance(Document document, Document linkDocument, Transform transform) : base(document)
        {
            _linkDocument = linkDocument;
            Name = linkDocument.Title;
            Category = Category.GetCategory(document, BuiltInCategory.OST_RvtLinks);
            Placement = transform;
        }

        /// <summary>Stand-in: where the link is placed in the host document.</summary>
        public Transform Placement { get; set; }

        public Document GetLinkDocument() => _linkDocument;
        public Transform GetTotalTransform() => Placement;
    }
}
