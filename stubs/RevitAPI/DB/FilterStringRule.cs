// Stand-in for the Revit API (Autodesk.Revit.DB): a rule that compares a string parameter. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class FilterStringRule : FilterRule
    {
        private readonly string _parameterName;
        private readonly string _value;

        /// <summary>Stand-in: Revit builds rules from a parameter value provider and an evaluator; here, string equality by parameter name.</summary>
        public FilterStringRule(string parameterName, string value)
        {
            _parameterName = parameterName;
            _value = value;
        }

        public override bool ElementPasses(Element element) => element.LookupParameter(_parameterName)?.AsString() == _value;
    }
}
