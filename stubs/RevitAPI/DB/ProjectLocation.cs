// Stand-in for the Revit API (Autodesk.Revit.DB): a project location (2015 and 2020 spellings). Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ProjectLocation : Element
    {
        private ProjectPosition _position = new ProjectPosition(0, 0, 0, 0);

        public ProjectLocation(Document document) : base(document) { SiteLocation = new SiteLocation(document); }

        public SiteLocation SiteLocation { get; }
        public SiteLocation GetSiteLocation() => SiteLocation;

        public ProjectPosition get_ProjectPosition(XYZ point) => _position;
        public void set_ProjectPosition(XYZ point, ProjectPosition position) => _position = position;
        public ProjectPosition GetProjectPosition(XYZ point) => _position;
        public void SetProjectPosition(XYZ point, ProjectPosition position) => _position = position;
    }
}
