// Stand-in for an element of the ArchiCAD model (wall, slab...): its name, visibility and triangulated 3D body.
using System.Collections.Generic;

namespace ArchiCAD
{
    public class Element
    {
        public string Name { get; set; }

        public bool IsVisibleIn3D { get; set; } = true;

        /// <summary>Body vertices, x, y, z in metres.</summary>
        public List<float[]> Vertices { get; } = new List<float[]>();

        /// <summary>Triangles as three indices into Vertices.</summary>
        public List<int[]> Triangles { get; } = new List<int[]>();
    }
}
