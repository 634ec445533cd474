/*
 * Holds per-element export data: an empty mesh created with each instance, the element id, a
 * project id, and an instancing flag that defaults to false.
 */
using Autodesk.Revit.DB;
using System;
using WelmeTor.Format.Resources.Geometry;
using Mesh = WelmeTor.Format.Resources.Geometry.Mesh;

namespace WelmeTor.Integration.Revit.Exporter
{
    internal class ElementExportInfo
    {
        public Mesh Mesh = new Mesh();
        public ElementId ElementId;
        public bool DisallowInstancing;
        public Guid ProjectId;
        public ElementExportInfo(Guid projectId, ElementId elementId)
        {
            ProjectId = projectId;
            ElementId = elementId;
        }
    }
}
