// Stand-in for the Revit API (Autodesk.Revit.DB): the geographic site of a project (angles in radians). Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class SiteLocation : Element
    {
        public SiteLocation(Document document) : base(document) { }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Elevation { get; set; }
        public double TimeZone { get; set; }
    }
}
