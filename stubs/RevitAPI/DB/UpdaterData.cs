// Stand-in for the Revit API (Autodesk.Revit.DB): what an updater sees of a committed transaction. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class UpdaterData
    {
        private readonly Document _document;
        private readonly ICollection<ElementId> _added, _modified, _geometry;

        internal UpdaterData(Document document, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> geometry)
        {
            _document = document;
            _added = added;
            _modified = modified;
            _geometry = geometry;
        }

        public Document GetDocument() => _document;
        public ICollection<ElementId> GetAddedElementIds() => _added.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => _modified.ToList();
        /// <summary>Stand-in documents delete no elements.</summary>
        public ICollection<ElementId> GetDeletedElementIds() => new List<ElementId>();

        public bool IsChangeTriggered(ElementId id, ChangeType changeType)
        {
            if (changeType == ChangeType.Geometry) return _geometry.Contains(id) || _added.Contains(id);
            if (changeType == ChangeType.ElementAddition) return _added.Contains(id);
            return _modified.Contains(id);
        }
    }
}
