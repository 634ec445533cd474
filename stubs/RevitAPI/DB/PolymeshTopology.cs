// Stand-in for the Revit API (Autodesk.Revit.DB): a triangulated face: points, normals, UVs and facets. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class PolymeshTopology
    {
        private readonly IList<XYZ> _points;
        private readonly IList<XYZ> _normals;
        private readonly IList<UV> _uvs;
        private readonly IList<PolymeshFacet> _facets;

        public PolymeshTopology(IList<XYZ> points, IList<XYZ> normals, IList<UV> uvs, IList<PolymeshFacet> facets, DistributionOfNormals distributionOfNormals)
        {
            _points = points;
            _normals = normals;
            _uvs = uvs;
            _facets = facets;
            DistributionOfNormals = distributionOfNormals;
        }

        public DistributionOfNormals DistributionOfNormals { get; }

        public IList<XYZ> GetPoints() => _points;
        public IList<XYZ> GetNormals() => _normals;
        public IList<UV> GetUVs() => _uvs;
        public IList<PolymeshFacet> GetFacets() => _facets;
    }
}
