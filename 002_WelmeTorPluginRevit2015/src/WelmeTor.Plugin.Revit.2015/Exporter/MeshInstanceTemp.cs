/*
 * Holds one placed mesh: the mesh and material ids, the Revit element and its unique id, the
 * placement transform and the element's category.
 */
using System;
using Autodesk.Revit.DB;

namespace WelmeTor.Plugin.Revit.Exporter
{
    class MeshInstanceTemp
    {
        public Guid MeshId;
        public Guid MaterialId;
        public ElementId ElementId;
        public string UniqueId;
        public Transform Transform;
        public Category Category;
    }
}
