using UnityEngine;
using WelmeTor.UnityApp;

public class VertexDisplayer : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        var mesh = GetComponent<MeshFilter>().sharedMesh;
        var point = mesh.vertices;
        var normal = mesh.normals;

        for (int i = 0; i < point.Length; ++i)
        {
            // Random jitter of up to 0.05 per axis spreads out vertices that share a position, so
            // their lines can be told apart.
            var tmp = point[i] + new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * 0.05f;
            // Lines last 1000 seconds and appear in the Scene view, or in the Game view when
            // gizmos are on.
            Debug.DrawLine(tmp, tmp + normal[i].normalized, Color.red, 1000f);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
