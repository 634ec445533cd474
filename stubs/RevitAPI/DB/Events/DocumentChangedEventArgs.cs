// Stand-in for the Revit API (Autodesk.Revit.DB.Events): what a committed transaction changed. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Events
{
    public class DocumentChangedEventArgs : EventArgs
    {
        private readonly Document _document;
        private readonly ICollection<ElementId> _added, _modified, _deleted;
        private readonly string _transactionName;

        internal DocumentChangedEventArgs(Document document, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted, string transactionName)
        {
            _document = document;
            _added = added;
            _modified = modified;
            _deleted = deleted;
            _transactionName = transactionName;
        }

        public Document GetDocument() => _document;
        public ICollection<ElementId> GetAddedElementIds() => _added.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => _modified.ToList();
        public ICollection<ElementId> GetDeletedElementIds() => _deleted.ToList();
        public IList<string> GetTransactionNames() => new List<string> { _transactionName };
    }
}
