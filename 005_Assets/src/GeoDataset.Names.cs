// The route feature's points under the name the OpenRouteService example reads.
using System.Collections.Generic;

public partial class GeoDataset
{
    public partial class GeometryNode
    {
        /// <summary>
        /// Returns the PathCoordinates list itself, so a change made through either name shows in
        /// both.
        /// </summary>
        public List<OnlineMapsVector2d> Points { get { return PathCoordinates; } }
    }
}
