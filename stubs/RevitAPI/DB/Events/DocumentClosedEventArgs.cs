// Stand-in for the Revit API (Autodesk.Revit.DB.Events): a document was closed. Not Autodesk code; written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB.Events
{
    public class DocumentClosedEventArgs : EventArgs
    {
        public DocumentClosedEventArgs(int documentId) { DocumentId = documentId; }
        public int DocumentId { get; }
    }
}
