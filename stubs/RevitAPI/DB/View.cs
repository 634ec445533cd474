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
        public void UnhideElements(ICollection<ElementId> ids) => _hidden.RemoveAll(ids.Contains);
        internal bool IsElementHidden(ElementId id) => _hidden.Contains(id);

        public ICollection<ElementId> GetFilters() => _filters.ToList();
        public void AddFilter(ElementId filterId) { if (!_filters.Contains(filterId)) _filters.Add(filterId); }
        public bool IsFilterApplied(ElementId filterId) => _filters.Contains(filterId);
        public OverrideGraphicSettings GetFilterOverrides(ElementId filterId) => _overrides.TryGetValue(filterId, out var o) ? o : new OverrideGraphicSettings();
        public void SetFilterOverrides(ElementId filterId, OverrideGraphicSettings settings) => _overrides[filterId] = settings;
        public bool GetFilterVisibility(ElementId filterId) => !_visibility.TryGetValue(filterId, out var v) || v;
        public void SetFilterVisibility(ElementId filterId, bool visible) => _visibility[filterId] = visible;
    }
}
