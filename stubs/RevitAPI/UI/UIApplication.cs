// Stand-in for the Revit API (Autodesk.Revit.UI): the user-interface application. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application application) { Application = application; }

        public ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; set; }

        /// <summary>Stand-in: the id of the add-in whose command runs.</summary>
        public AddInId ActiveAddInId { get; set; }
    }
}
