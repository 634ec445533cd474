// Stand-in for the Revit API (Autodesk.Revit.DB): the definition (name, group, type) of a parameter. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Definition
    {
        public Definition(string name, BuiltInParameterGroup parameterGroup, ParameterType parameterType)
        {
            Name = name;
            ParameterGroup = parameterGroup;
            ParameterType = parameterType;
        }

        public string Name { get; }
        public BuiltInParameterGroup ParameterGroup { get; }
        public ParameterType ParameterType { get; }
    }
}
