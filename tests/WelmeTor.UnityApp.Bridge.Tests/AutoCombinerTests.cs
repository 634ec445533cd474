using System.Linq;
using UnityEngine;
using WelmeTor.UnityApp.Bridge;
using Xunit;

public class AutoCombinerTests
{
    private static GameObject Instance(Mesh mesh, Material[] materials, Vector3 position)
    {
        var go = new GameObject("instance");
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        go.AddComponent<MeshRenderer>().sharedMaterials = materials;
        go.transform.position = position;
        go.AddComponent<AutoCombineRenderProxy>();
        return go;
    }

    private static Mesh TwoSubMeshes()
    {
        var mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up, new Vector3(1, 1, 0) }, subMeshCount = 2 };
        mesh.SetTriangles(new[] { 0, 1, 2 }, 0);
        mesh.SetTriangles(new[] { 1, 3, 2 }, 1);
        mesh.RecalculateNormals();
        return mesh;
    }

    [Fact]
    public void RenderersOfOneMaterialAreDrawnAsOneCombinedMeshUntilTheyGoAway()
    {
        Engine.NewScene();
        var combiner = new GameObject("AutoCombiner", typeof(AutoCombiner));
        var mesh = TwoSubMeshes();
        var red = new Material(Shader.Find("Standard")) { name = "red" };
        var blue = new Material(Shader.Find("Standard")) { name = "blue" };
        var a = Instance(mesh, new[] { red, blue }, Vector3.zero);
        var b = Instance(mesh, new[] { red, blue }, new Vector3(5, 0, 0));
        PlayerLoop.RunFrame();

        var combined = combiner.GetComponentsInChildren<MeshFilter>().ToDictionary(f => f.name, f => f.sharedMesh);
        Assert.Equal(new[] { "blue", "red" }, combined.Keys.OrderBy(k => k).ToArray());
        Assert.Equal(6, combined["red"].vertexCount);
        Assert.Equal(6, combined["red"].triangles.Length);
        Assert.Equal(new Vector3(3, 0.5f, 0), combined["red"].bounds.center);
        Assert.Contains(new Vector3(6, 1, 0), combined["blue"].vertices);
        Assert.False(a.GetComponent<MeshRenderer>().enabled);

        Object.DestroyImmediate(b);
        PlayerLoop.RunFrame();
        Assert.Equal(3, combiner.GetComponentsInChildren<MeshFilter>().First(f => f.name == "red").sharedMesh.vertexCount);
    }

    [Fact]
    public void SubMeshesOfOneMeshWithOneMaterialShareItsBatch()
    {
        Engine.NewScene();
        var combiner = new GameObject("AutoCombiner", typeof(AutoCombiner));
        var mesh = TwoSubMeshes();
        var red = new Material(Shader.Find("Standard")) { name = "red" };
        var a = Instance(mesh, new[] { red, red }, Vector3.zero);
        PlayerLoop.RunFrame();
        Assert.Equal(6, combiner.GetComponentsInChildren<MeshFilter>().Single().sharedMesh.vertexCount);

        Object.DestroyImmediate(a);
        PlayerLoop.RunFrame();
        Assert.Empty(combiner.GetComponentsInChildren<MeshFilter>());
    }

    [Fact]
    public void ABatchTakesSubMeshesUpToItsVertexLimit()
    {
        Engine.NewScene();
        var combiner = new GameObject("AutoCombiner", typeof(AutoCombiner)).GetComponent<AutoCombiner>();
        combiner.maxVertexCountPerBatch = 6; // room for two sub-meshes of 3 vertices
        combiner.mergePriority = 1f;
        var mesh = TwoSubMeshes();
        var materials = new[] { new Material(Shader.Find("Standard")) { name = "red" }, new Material(Shader.Find("Standard")) { name = "blue" } };
        var first = Instance(mesh, materials, Vector3.zero);
        Instance(mesh, materials, Vector3.right);
        Instance(mesh, materials, Vector3.up);
        PlayerLoop.RunFrame();
        Object.DestroyImmediate(first); // the second moves into the third's batch, which has room for it
        PlayerLoop.RunFrame();

        Assert.Equal(new[] { 6, 6 }, combiner.GetComponentsInChildren<MeshFilter>().Select(f => f.sharedMesh.vertexCount).ToArray());
    }
}
