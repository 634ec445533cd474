// Stand-in for the Revit API (Autodesk.Revit.DB): an element of the in-memory model. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A model element. Revit computes an element's geometry; here the host sets it (Geometry), and
    /// get_Geometry hands it out. Constructing an element adds it to its document.
    /// </summary>
    public class Element
    {
        private ElementId _typeId = ElementId.InvalidElementId;

        public Element(Document document)
        {
            Document = document;
            document.AddElement(this);
        }

        public Document Document { get; }
        public ElementId Id { get; internal set; }
        public string UniqueId => $"{Document.Guid}-{Id.IntegerValue:x8}";
        public virtual string Name { get; set; } = "";
        public Category Category { get; set; }
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public ParameterSet Parameters { get; } = new ParameterSet();

        /// <summary>Stand-in: the geometry Revit would compute for the element.</summary>
        public GeometryElement Geometry { get; set; }

        public ElementId GetTypeId() => _typeId;
        public ElementId ChangeTypeId(ElementId typeId) { _typeId = typeId; Document.MarkModified(this, false); return typeId; }

        public virtual GeometryElement get_Geometry(Options options) => Geometry;

        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            var points = get_Geometry(new Options())?.GetPoints(Transform.Identity).ToList();
            if (points == null || points.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)),
            };
        }

        public Parameter LookupParameter(string name) => Parameters.FirstOrDefault(p => p.Definition.Name == name);

        public bool CanBeHidden(View view) => view != null;
        public bool IsHidden(View view) => view.IsElementHidden(Id);

        public static ChangeType GetChangeTypeAny() => ChangeType.Any;
        public static ChangeType GetChangeTypeGeometry() => ChangeType.Geometry;
        public static ChangeType GetChangeTypeElementAddition() => ChangeType.ElementAddition;
        public static ChangeType GetChangeTypeElementDeletion() => ChangeType.ElementDeletion;
    }
}
