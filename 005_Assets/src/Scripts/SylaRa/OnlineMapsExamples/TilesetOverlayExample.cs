/*
 * Draws a chosen texture as a flat quad over the tileset map, treating the image as spanning the
 * whole world and showing only the part that matches the current view. Start builds the child
 * object, material and mesh, then hooks UpdateMesh to position and zoom changes and calls it once
 * so the quad is filled before the first move. Update keeps the material's alpha matched to the
 * alpha field.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// Adds a tile overlay to the map using TilesetControl.
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/TilesetOverlayExample")]
    public class TilesetOverlayExample : MonoBehaviour
    {
        /// <summary>
        /// Overlay opacity
        /// </summary>
        [Range(0, 1)] public float alpha = 1;

        /// <summary>
        /// Overlay image
        /// </summary>
        public Texture texture;

        private Mesh mesh;
        private Material mat;
        private Collider coll;

        private void UpdateMesh()
        {
            OnlineMapsTileSetControl control = OnlineMapsTileSetControl.instance;
            if (coll == null) coll = control.GetComponent<Collider>();
            mesh.Clear();
            Vector2 clScale = control.sizeInScene;
            float min = 0.5f;
            // The quad runs from -sizeInScene.x to 0 on x and from 0 to sizeInScene.y on z, at
            // height 0.5.
            Vector3 c1 = new Vector3((float) -clScale.x, 0, 0);
            Vector3 c2 = new Vector3(0, 0, (float) clScale.y);

            mesh.vertices = new[]
            {
                new Vector3(c1.x, min, c1.z),
                new Vector3(c1.x, min, c2.z),
                new Vector3(c2.x, min, c2.z),
                new Vector3(c2.x, min, c1.z),
            };

            mesh.normals = new[]
            {
                Vector3.up,
                Vector3.up,
                Vector3.up,
                Vector3.up
            };

            OnlineMaps api = OnlineMaps.instance;
            api.GetTileCorners(out var left, out var top, out var right, out var buttom);
            // There are 2^zoom tiles per axis, so dividing tile coordinates by this gives world
            // fractions from 0 to 1; at zoom 3, left tile 2 gives 0.25.
            int zoom = 1 << api.zoom;
            float xMin = (float) (left / zoom);
            float xMax = (float) (right / zoom);
            // If the view crosses the wrap line, right falls below left; for example, 0.9 and 0.1
            // become 0.9 and 1.1.
            if (xMin > xMax) xMax += 1;
            // The values are subtracted from 1 because tile y grows downward while texture V grows
            // upward.
            float yMin = (float) (1 - top / zoom);
            float yMax = (float) (1 - buttom / zoom);

            mesh.uv = new[]
            {
                new Vector2(xMax, yMin),
                new Vector2(xMax, yMax),
                new Vector2(xMin, yMax),
                new Vector2(xMin, yMin)
            };

            mesh.SetTriangles(new[]
            {
                0,
                1,
                2,
                0,
                2,
                3
            }, 0);

            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
        }

        private void Start()
        {
            GameObject container = new GameObject("OverlayContainer");
            container.transform.parent = transform;
            MeshRenderer renderer = container.AddComponent<MeshRenderer>();
            MeshFilter filter = container.AddComponent<MeshFilter>();
            mat = new Material(Shader.Find("Transparent/Diffuse")) { mainTexture = texture };
            renderer.sharedMaterial = mat;
            mesh = filter.sharedMesh = new Mesh() { name = "Overlay Mesh"};
            // The mesh is marked dynamic because it is rebuilt on every pan and zoom.
            mesh.MarkDynamic();
            mesh.vertices = new Vector3[4];
            OnlineMaps.instance.OnChangePosition += UpdateMesh;
            OnlineMaps.instance.OnChangeZoom += UpdateMesh;
            UpdateMesh();
        }

        private void Update()
        {
            // The colour is written only when alpha has changed, not every frame.
            if (Mathf.Abs(mat.color.a - alpha) > float.Epsilon)
            {
                Color color = mat.color;
                color.a = alpha;
                mat.color = color;
            }
        }
    }
}
