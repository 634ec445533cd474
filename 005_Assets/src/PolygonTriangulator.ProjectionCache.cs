/*
 * Lifts a 2D point onto the ground plane: y becomes z, and height is zero.
 */
using UnityEngine;

public partial class PolygonTriangulator
{
    private sealed partial class ProjectionCache
    {
        internal Vector3 ToGroundPosition(Vector2 i)
        {
            return new Vector3(i.x, 0f, i.y);
        }
    }
}
