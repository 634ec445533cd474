// Stand-in for the Revit API (Autodesk.Revit.DB): a material with its appearance asset. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Material : Element
    {
        public Material(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_Materials); }

        public Color Color { get; set; } = new Color(127, 127, 127);
        public int Transparency { get; set; }
        public int Shininess { get; set; } = 64;
        public int Smoothness { get; set; } = 50;
        public ElementId AppearanceAssetId { get; set; } = ElementId.InvalidElementId;

        public static ElementId Create(Document document, string name) => new Material(document) { Name = name }.Id;
    }
}
