// Stand-in for the Revit API (Autodesk.Revit.DB): a parameter of an element: its value, set and read as Revit does. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Parameter
    {
        private static int _nextId = -5000000;
        private object _value;

        /// <summary>Stand-in: Revit creates parameters from families and shared parameters; the host adds them to an element.</summary>
        public Parameter(Element element, string name, BuiltInParameterGroup group, ParameterType type, StorageType storageType)
        {
            Element = element;
            Definition = new Definition(name, group, type);
            StorageType = storageType;
            Id = new ElementId(_nextId--);
            element.Parameters.Insert(this);
        }

        public Element Element { get; }
        public Definition Definition { get; }
        public ElementId Id { get; }
        public StorageType StorageType { get; }

        public int AsInteger() => _value is int i ? i : 0;
        public double AsDouble() => _value is double d ? d : 0;
        public string AsString() => StorageType == StorageType.String ? _value as string : null;
        public ElementId AsElementId() => _value as ElementId ?? ElementId.InvalidElementId;

        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.Integer: return AsInteger().ToString(System.Globalization.CultureInfo.InvariantCulture);
                case StorageType.Double: return AsDouble().ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
                case StorageType.ElementId: return Element.Document.GetElement(AsElementId())?.Name;
                default: return AsString();
            }
        }

        public bool Set(int value) => SetValue(value, StorageType.Integer);
        public bool Set(double value) => SetValue(value, StorageType.Double);
        public bool Set(string value) => SetValue(value, StorageType.String);
        public bool Set(ElementId value) => SetValue(value, StorageType.ElementId);

        private bool SetValue(object value, StorageType storageType)
        {
            if (storageType != StorageType) throw new Exceptions.InvalidOperationException("The storage type of the parameter is " + StorageType + ".");
            _value = value;
            Element.Document.MarkModified(Element, false);
            return true;
        }
    }
}
