// Stand-in for the Revit API (Autodesk.Revit.DB): a 3D view with its orientation and section box. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class View3D : View
    {
        private BoundingBoxXYZ _sectionBox;
        private ViewOrientation3D _orientation = new ViewOrientation3D(new XYZ(-50, -50, 50), new XYZ(0.4082, 0.4082, 0.8165), new XYZ(0.5774, 0.5774, -0.5774));

        public View3D(Document document) : base(document) { }

        public bool IsSectionBoxActive { get; set; }

        public BoundingBoxXYZ GetSectionBox() => _sectionBox;
        public void SetSectionBox(BoundingBoxXYZ box) { _sectionBox = box; IsSectionBoxActive = box != null; }

        public ViewOrientation3D GetOrientation() => _orientation;

        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId) => new View3D(document) { Name = "{3D}" };
    }
}
