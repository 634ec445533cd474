// Stand-in for the Revit API (Autodesk.Revit.DB): moving elements (their geometry moves with them). Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public static class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementId, XYZ translation)
        {
            // An id not in the document throws NullReferenceException in this stub, whereas Revit
            // throws ArgumentException.
            var element = document.GetElement(elementId);
            var move = Transform.CreateTranslation(translation);
            if (element is FamilyInstance instance) instance.Placement = move.Multiply(instance.Placement);
            else if (element.Geometry != null) element.Geometry = element.Geometry.GetTransformed(move);
            document.MarkModified(element, true);
        }
    }
}
