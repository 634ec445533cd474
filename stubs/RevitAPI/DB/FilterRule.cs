// Stand-in for the Revit API (Autodesk.Revit.DB): a rule of a parameter filter. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class FilterRule
    {
        public abstract bool ElementPasses(Element element);
    }
}
