// Stand-in for the Revit API (Autodesk.Revit.DB): passes elements that meet all of its rules. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementParameterFilter : ElementFilter
    {
        private readonly List<FilterRule> _rules;
        public ElementParameterFilter(IList<FilterRule> rules) { _rules = rules.ToList(); }
        public ElementParameterFilter(FilterRule rule) : this(new List<FilterRule> { rule }) { }
        public override bool PassesFilter(Element element) => element != null && _rules.All(r => r.ElementPasses(element));
    }
}
