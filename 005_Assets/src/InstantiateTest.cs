/*
 * Spawns a grid of prefab copies when enabled, one per cell of Counts, placed at each cell index
 * scaled per axis by Distance and parented to this object.
 */
using UnityEngine;

public class InstantiateTest : MonoBehaviour
{
    public GameObject prefab;
    public Vector3Int Counts = new Vector3Int(10, 1, 10);
    public Vector3 Distance = Vector3.one * 2;
    void OnEnable()
    {
        for (int z = 0; z < Counts.z; z++)
        {
            for (int y = 0; y < Counts.y; y++)
            {
                for (int x = 0; x < Counts.x; x++)
                {
                    // Each re-enable spawns another full grid.
                    Instantiate(prefab, new Vector3(Distance.x * x, Distance.y * y, Distance.z * z), Quaternion.identity, transform);
                }
            }
        }
    }
}
