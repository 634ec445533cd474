/*
 * Holds one element's export data as a triangle mesh per material. The TriangleMesh getter looks
 * up the mesh for ExportDataHolder.CurrentMaterialId and creates it on first use, so that material
 * id must be set before geometry is added for it.
 */
using Autodesk.Revit.DB;
using WelmeTor.FileStream;
using System.Collections.Generic;
using System.Linq;

namespace WelmeTor.Plugin.Revit.Exporter
{
    internal class ElementExportInfo
    {
        public Dictionary<ElementId, TriangleMesh> MaterialIdToTriangleMeshMap =
            new Dictionary<ElementId, TriangleMesh>();

        public string UniqueId = "";

        public bool DisallowInstancing;

        public ElementExportInfo(ElementId elementId)
        {
            ElementId = elementId;
        }

        /// <summary>
        /// ToList copies, so changing the returned list leaves the map untouched.
        /// </summary>
        public List<TriangleMesh> TriangleMeshes => MaterialIdToTriangleMeshMap.Values.ToList();

        public List<ElementId> MaterialIds => MaterialIdToTriangleMeshMap.Keys.ToList();

        public TriangleMesh TriangleMesh
        {
            get
            {
                TriangleMesh triangleMesh;
                if (MaterialIdToTriangleMeshMap.TryGetValue(ExportDataHolder.CurrentMaterialId, out triangleMesh))
                {
                    return triangleMesh;
                }

                var count = MaterialIdToTriangleMeshMap.Count;
                // The index is the number of meshes already present: the element's first material
                // gets 0, the second 1, so the guid depends on the order in which materials
                // appear.
                var meshGuid =
                    Utils.GetMeshHashedGuid(ExportDataHolder.ProjectGuid, ElementId.ToString(), count.ToString());
                var newTriangleMesh = new TriangleMesh(meshGuid);
                MaterialIdToTriangleMeshMap.Add(ExportDataHolder.CurrentMaterialId, newTriangleMesh);
                return newTriangleMesh;
            }
        }

        public ElementId ElementId;

        public Category Category;
    }
}
