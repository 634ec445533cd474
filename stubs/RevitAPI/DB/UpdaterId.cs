// Stand-in for the Revit API (Autodesk.Revit.DB): the id of an updater. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class UpdaterId
    {
        private readonly AddInId _addInId;
        private readonly Guid _guid;
        public UpdaterId(AddInId addInId, Guid guid) { _addInId = addInId; _guid = guid; }
        public Guid GetGUID() => _guid;
        public override bool Equals(object obj) => obj is UpdaterId other && other._guid == _guid;
        public override int GetHashCode() => _guid.GetHashCode();
    }
}
