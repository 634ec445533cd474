// Stand-in for the TALSARIX lighting core's ray tables: for a size n (from 2), n*n directions: a grid over the
// square [-1, 1]^2 (a spot light's cone) and evenly spread points of the unit sphere (a point light), at index n - 2.
using UnityEngine;

public static class SamplePointTables
{
    private const int MaxSize = 32;

    public static readonly Vector2[][] GridPointSets = new Vector2[MaxSize - 1][];
    public static readonly Vector3[][] SpherePointSets = new Vector3[MaxSize - 1][];

    static SamplePointTables()
    {
        for (int n = 2; n <= MaxSize; n++)
        {
            Vector2[] grid = new Vector2[n * n];
            Vector3[] sphere = new Vector3[n * n];
            for (int i = 0; i < n * n; i++)
            {
                grid[i] = new Vector2(2f * (i % n) / (n - 1) - 1f, 2f * (i / n) / (n - 1) - 1f);
                // Fibonacci sphere: heights evenly spaced, turned by the golden angle.
                float y = 1f - 2f * (i + 0.5f) / (n * n);
                float r = Mathf.Sqrt(1f - y * y);
                float a = i * Mathf.PI * (3f - Mathf.Sqrt(5f));
                sphere[i] = new Vector3(Mathf.Cos(a) * r, y, Mathf.Sin(a) * r);
            }
            GridPointSets[n - 2] = grid;
            SpherePointSets[n - 2] = sphere;
        }
    }
}
