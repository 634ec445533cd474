// Stand-in for the Revit API (Autodesk.Revit.DB): a view: hidden elements and view filters. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class View : Element
    {
        private readonly List<ElementId> _hidden = new List<ElementId>();
        private readonly List<ElementId> _filters = new List<ElementId>();
        private readonly Dictionary<ElementId, OverrideGraphicSettings> _overrides = new Dictionary<ElementId, OverrideGraphicSettings>();
        private readonly Dictionary<ElementId, bool> _visibility = new Dictionary<ElementId, bool>();

        public View(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_Views); }

        public string ViewName { get => Name; set => Name = value; }
        public bool IsTemplate { get; set; }
        public virtual bool CanBePrinted => !IsTemplate;

        public void HideElements(ICollection<ElementId> ids) => _hidden.AddRange(ids.Where(id => !_hidden.Contains(id)));
        internal bool IsElementHidden(ElementId id) => _hidden.Contains(id);

        public ICollection<ElementId> GetFilters() => _filters.ToList();
        public bool IsFilterApplied(ElementId filterId) => _filters.Contains(filterId);
        public OverrideGraphicSettings GetFilterOverrides(ElementId filterId) => _overrides.TryGetValue(filterId, out var o) ? o : new OverrideGraphicSettings();
        public bool GetFilterVisibility(ElementId filterId) => !_visibility.TryGetValue(filterId, out var v) || v;
    }
}
