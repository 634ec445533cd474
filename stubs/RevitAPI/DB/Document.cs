// Stand-in for the Revit API (Autodesk.Revit.DB): a document: its elements, its changes and the updaters that watch them. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        private static int _documentCount;
        private readonly Dictionary<ElementId, Element> _elements = new Dictionary<ElementId, Element>();
        private readonly List<Element> _order = new List<Element>();
        private int _nextId;
        internal readonly List<ElementId> Added = new List<ElementId>();
        internal readonly List<ElementId> Modified = new List<ElementId>();
        internal readonly List<ElementId> GeometryChanged = new List<ElementId>();

        /// <summary>Stand-in: Revit opens documents from files; the host example builds them in memory.</summary>
        public Document(ApplicationServices.Application application, string pathName)
        {
            Application = application;
            PathName = pathName;
            _nextId = 100000 * ++_documentCount;
            application.Documents.Add(this);
            ActiveProjectLocation = new ProjectLocation(this) { Name = "Internal" };
        }

        public ApplicationServices.Application Application { get; }
        public string PathName { get; }
        public string Title => System.IO.Path.GetFileNameWithoutExtension(PathName);
        public Guid Guid { get; } = Guid.NewGuid();
        /// <summary>Stand-in documents are not workshared.</summary>
        public Guid WorksharingCentralGUID => throw new Exceptions.InvalidOperationException("The document is not workshared.");
        public View ActiveView { get; set; }
        public ProjectLocation ActiveProjectLocation { get; set; }
        internal IEnumerable<Element> Elements => _order;

        public Element GetElement(ElementId id) => id != null && _elements.TryGetValue(id, out var e) ? e : null;

        internal void AddElement(Element element)
        {
            element.Id = new ElementId(++_nextId);
            _elements[element.Id] = element;
            _order.Add(element);
            Added.Add(element.Id);
        }

        internal void MarkModified(Element element, bool geometry)
        {
            if (Added.Contains(element.Id)) return;
            if (!Modified.Contains(element.Id)) Modified.Add(element.Id);
            if (geometry && !GeometryChanged.Contains(element.Id)) GeometryChanged.Add(element.Id);
        }

        internal void ClearChanges()
        {
            Added.Clear();
            Modified.Clear();
            GeometryChanged.Clear();
        }
    }
}
