/*
 * Keeps the material ids of one symbol instance; the constructor copies a given list into its own
 * list, or leaves it empty when none is passed.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace WelmeTor.Plugin.Revit.Exporter
{
    class SymbolInstanceMaterials
    {
        public readonly List<ElementId> MaterialIds = new List<ElementId>();
        public SymbolInstanceMaterials(List<ElementId> materialIds = null)
        {
            if (materialIds != null)
            {
                MaterialIds.AddRange(materialIds);
            }
        }
    }
}
