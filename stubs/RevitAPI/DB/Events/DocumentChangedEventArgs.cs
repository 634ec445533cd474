// Stand-in for the Revit API (Autodesk.Revit.DB.Events): a committed transaction changed a document. Not Autodesk code; written from the add-ins' calls.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Events
{
    public class DocumentChangedEventArgs : EventArgs
    {
        private readonly Document _document;

        internal DocumentChangedEventArgs(Document document) { _document = document; }

        public Document GetDocument() => _document;
    }
}
