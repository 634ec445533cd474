/*
 * Describes a symbol as a tree: each definition keeps its element id and material ids, plus nested
 * symbols, each paired with the transform that places it inside its parent.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace WelmeTor.Plugin.Revit.Exporter
{
    class SymbolDefinition
    {
        public ElementId SymbolId;
        public List<NestedSymbolDefinition> NestedSymbols = new List<NestedSymbolDefinition>();
        public List<ElementId> MaterialIds = new List<ElementId>();
        public SymbolDefinition(ElementId symbolId)
        {
            SymbolId = symbolId;
        }
    }

    class NestedSymbolDefinition
    {
        public Transform Transform;
        public SymbolDefinition Symbol;
        public NestedSymbolDefinition(Transform transform, SymbolDefinition symbol)
        {
            Transform = transform;
            Symbol = symbol;
        }
    }
}
