// Stand-in for ClipperLib.PolyTree: the solution of a clipping (here its open paths).
using System.Collections.Generic;
using TilePoint = TileArchive.TilePoint;

namespace ClipperLib
{
    public class PolyTree
    {
        public readonly List<List<TilePoint>> OpenPaths = new List<List<TilePoint>>();
    }
}
