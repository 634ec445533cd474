// Stand-in for the Revit API (Autodesk.Revit.DB): an element category (one per built-in category and document). Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Category
    {
        private static readonly Dictionary<(Document, BuiltInCategory), Category> _categories = new Dictionary<(Document, BuiltInCategory), Category>();

        private Category(BuiltInCategory category)
        {
            Id = new ElementId(category);
            Name = category.ToString().Substring(4).Replace('_', ' ');
            HasMaterialQuantities = category != BuiltInCategory.OST_Grids && category != BuiltInCategory.OST_Levels && category != BuiltInCategory.OST_Views && category != BuiltInCategory.OST_RvtLinks;
        }

        public ElementId Id { get; }
        public string Name { get; }
        public bool HasMaterialQuantities { get; }

        public static Category GetCategory(Document document, BuiltInCategory category)
        {
            if (!_categories.TryGetValue((document, category), out var result))
                _categories[(document, category)] = result = new Category(category);
            return result;
        }
    }
}
