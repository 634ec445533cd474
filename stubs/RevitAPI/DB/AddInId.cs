// Stand-in for the Revit API (Autodesk.Revit.DB): the id of an add-in. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class AddInId
    {
        private readonly Guid _guid;
        public AddInId(Guid guid) { _guid = guid; }
        public Guid GetGUID() => _guid;
    }
}
