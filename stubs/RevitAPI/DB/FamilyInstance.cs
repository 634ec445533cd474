// Stand-in for the Revit API (Autodesk.Revit.DB): a placed family: its geometry is the symbol's geometry under the instance transform. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class FamilyInstance : Element
    {
        public FamilyInstance(Document document, FamilySymbol symbol, Transform transform) : base(document)
        {
            Symbol = symbol;
            Name = symbol.Name;
            Category = symbol.Category;
            ChangeTypeId(symbol.Id);
            Placement = transform;
        }

        public FamilySymbol Symbol { get; }
        public Architecture.Room Room { get; set; }

        /// <summary>Stand-in: the instance's placement (Revit keeps it in the element's location).</summary>
        public Transform Placement { get; set; }

        public Transform GetTransform() => Placement;

        public override GeometryElement get_Geometry(Options options)
        {
            var result = new GeometryElement();
            result.Add(new GeometryInstance(Symbol, Placement));
            if (Geometry != null) foreach (var g in Geometry) result.Add(g);
            return result;
        }
    }
}
