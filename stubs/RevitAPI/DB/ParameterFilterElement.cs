// Stand-in for the Revit API (Autodesk.Revit.DB): a rule-based view filter. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ParameterFilterElement : FilterElement
    {
        private readonly List<ElementId> _categories = new List<ElementId>();
        private readonly List<FilterRule> _rules = new List<FilterRule>();

        private ParameterFilterElement(Document document) : base(document) { }

        public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories, IList<FilterRule> rules = null)
        {
            var filter = new ParameterFilterElement(document) { Name = name };
            filter._categories.AddRange(categories);
            if (rules != null) filter._rules.AddRange(rules);
            return filter;
        }

        public ICollection<ElementId> GetCategories() => _categories.ToList();
        public IList<FilterRule> GetRules() => _rules.ToList();
    }
}
