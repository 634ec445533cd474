// Stand-in for the Revit API (Autodesk.Revit.DB): a face with its material and its triangulation (the polymesh the exporter hands out). Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Face
    {
        public Face(ElementId materialElementId, PolymeshTopology polymesh)
        {
            MaterialElementId = materialElementId;
            Polymesh = polymesh;
        }

        public ElementId MaterialElementId { get; }

        /// <summary>Stand-in: the triangulation Revit computes for export.</summary>
        public PolymeshTopology Polymesh { get; }

        internal Face GetTransformed(Transform t) => new Face(MaterialElementId, new PolymeshTopology(
            Polymesh.GetPoints().Select(t.OfPoint).ToList(), Polymesh.GetNormals().Select(n => t.OfVector(n).Normalize()).ToList(),
            Polymesh.GetUVs(), Polymesh.GetFacets(), Polymesh.DistributionOfNormals));
    }
}
