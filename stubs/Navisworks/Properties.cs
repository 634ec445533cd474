// Stand-in for Navisworks item properties (Autodesk.Navisworks.Api): categories of data properties whose values are
// VariantData.
using System;
using System.Collections.Generic;

namespace Autodesk.Navisworks.Api
{
    public class PropertyCategoryCollection : List<PropertyCategory> { }

    public class PropertyCategory
    {
        public PropertyCategory(string displayName) { DisplayName = displayName; }

        public string DisplayName { get; }

        public DataPropertyCollection Properties { get; } = new DataPropertyCollection();
    }

    public class DataPropertyCollection : List<DataProperty> { }

    public class DataProperty
    {
        public DataProperty(string displayName, VariantData value) { DisplayName = displayName; Value = value; }

        public string DisplayName { get; }

        public VariantData Value { get; }
    }

    public enum VariantDataType
    {
        None, Double, Int32, Boolean, DisplayString, DateTime, DoubleLength, DoubleAngle, NamedConstant,
        IdentifierString, DoubleArea, DoubleVolume, Point3D, Point2D
    }

    public class NamedConstant
    {
        public NamedConstant(int value, string name) { Value = value; Name = name; }

        public int Value { get; }

        public string Name { get; }
    }

    public class VariantData
    {
        private readonly object value;

        private VariantData(VariantDataType type, object value) { DataType = type; this.value = value; }

        public VariantDataType DataType { get; }

        public static VariantData FromDisplayString(string s) => new VariantData(VariantDataType.DisplayString, s);
        public static VariantData FromIdentifierString(string s) => new VariantData(VariantDataType.IdentifierString, s);
        public static VariantData FromDouble(double d) => new VariantData(VariantDataType.Double, d);
        public static VariantData FromDoubleLength(double d) => new VariantData(VariantDataType.DoubleLength, d);
        public static VariantData FromDoubleArea(double d) => new VariantData(VariantDataType.DoubleArea, d);
        public static VariantData FromDoubleVolume(double d) => new VariantData(VariantDataType.DoubleVolume, d);
        public static VariantData FromDoubleAngle(double d) => new VariantData(VariantDataType.DoubleAngle, d);
        public static VariantData FromInt32(int i) => new VariantData(VariantDataType.Int32, i);
        public static VariantData FromBoolean(bool b) => new VariantData(VariantDataType.Boolean, b);
        public static VariantData FromDateTime(DateTime t) => new VariantData(VariantDataType.DateTime, t);
        public static VariantData FromNamedConstant(NamedConstant c) => new VariantData(VariantDataType.NamedConstant, c);
        public static VariantData FromPoint3D(Point3D p) => new VariantData(VariantDataType.Point3D, p);
        public static VariantData FromPoint2D(Point2D p) => new VariantData(VariantDataType.Point2D, p);

        public double ToDouble() => (double)value;
        public double ToDoubleLength() => (double)value;
        public double ToDoubleArea() => (double)value;
        public double ToDoubleVolume() => (double)value;
        public double ToDoubleAngle() => (double)value;
        public int ToInt32() => (int)value;
        public bool ToBoolean() => (bool)value;
        public DateTime ToDateTime() => (DateTime)value;
        public string ToDisplayString() => (string)value;
        public string ToIdentifierString() => (string)value;
        public NamedConstant ToNamedConstant() => (NamedConstant)value;
        public Point3D ToPoint3D() => (Point3D)value;
        public Point2D ToPoint2D() => (Point2D)value;
    }
}
