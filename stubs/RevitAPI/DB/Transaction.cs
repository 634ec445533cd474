// Stand-in for the Revit API (Autodesk.Revit.DB): a transaction: on commit the updaters whose triggers match run, then DocumentChanged is raised. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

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
            _document.IsModifiable = true;
            return Status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            _document.IsModifiable = false;
            var added = _document.Added.ToList();
            var modified = _document.Modified.ToList();
            var geometry = _document.GeometryChanged.ToList();
            var deleted = _document.Deleted.ToDictionary(p => p.Key, p => p.Value);
            _document.ClearChanges();
            UpdaterRegistry.RunUpdaters(_document, added, modified, geometry, deleted);
            _document.Application.RaiseDocumentChanged(new Events.DocumentChangedEventArgs(_document, added, modified, deleted.Keys.ToList(), Name));
            return Status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            _document.IsModifiable = false;
            return Status = TransactionStatus.RolledBack;
        }

        public void Dispose() { }
    }
}
