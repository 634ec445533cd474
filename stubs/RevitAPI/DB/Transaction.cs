// Stand-in for the Revit API (Autodesk.Revit.DB): a transaction: on commit the updaters whose triggers match run, then DocumentChanged is raised. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Uninitialized, Started, Committed }

    public class Transaction : IDisposable
    {
        private readonly Document _document;

        public Transaction(Document document, string name)
        {
            _document = document;
            Name = name;
        }

        public string Name { get; }
        public TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;

        public TransactionStatus Start()
        {
            _document.ClearChanges();
            return Status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            var added = _document.Added.ToList();
            var modified = _document.Modified.ToList();
            var geometry = _document.GeometryChanged.ToList();
            _document.ClearChanges();
            UpdaterRegistry.RunUpdaters(_document, added, modified, geometry);
            _document.Application.RaiseDocumentChanged(new Events.DocumentChangedEventArgs(_document));
            return Status = TransactionStatus.Committed;
        }

        public void Dispose() { }
    }
}
