// Stand-in for the Revit API (Autodesk.Revit.DB.Events): a document was opened. Not Autodesk code; written from the add-ins' calls.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Events
{
    public class DocumentOpenedEventArgs : EventArgs
    {
        public DocumentOpenedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }
}
