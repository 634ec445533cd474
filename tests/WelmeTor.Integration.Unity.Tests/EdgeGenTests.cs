using System.Linq;
using UnityEngine;
using WelmeTor.Integration.Unity;
using Xunit;

public class EdgeGenTests
{
    private static MeshFilter Quad()
    {
        var go = new GameObject("quad");
        var filter = go.AddComponent<MeshFilter>();
        filter.sharedMesh = new Mesh
        {
            vertices = new[] { Vector3.zero, Vector3.right, new Vector3(1, 1, 0), Vector3.up },
            triangles = new[] { 0, 1, 2, 0, 2, 3 }
        };
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        return filter;
    }

    /// <summary>
    /// Each pair of line indices is sorted, then the pairs themselves are sorted. The comparison
    /// therefore ignores edge direction and the order of edges in the index buffer.
    /// </summary>
    private static int[][] Edges(int[] lines) =>
        Enumerable.Range(0, lines.Length / 2).Select(i => new[] { lines[2 * i], lines[2 * i + 1] }.OrderBy(v => v).ToArray())
            .OrderBy(e => e[0]).ThenBy(e => e[1]).ToArray();

    [Fact]
    public void TheOutlineOfAMeshBecomesALineSubMeshDrawnInTheLineMaterial()
    {
        Engine.NewScene();
        var filter = Quad();
        EdgeGen.GenerateEdgeOnMesh(filter, Color.blue);

        var mesh = filter.sharedMesh;
        Assert.Equal(2, mesh.subMeshCount);
        Assert.Equal(MeshTopology.Lines, mesh.GetTopology(1));
        // The four sides; the diagonal that both triangles share is no edge.
        Assert.Equal(new[] { new[] { 0, 1 }, new[] { 0, 3 }, new[] { 1, 2 }, new[] { 2, 3 } }, Edges(mesh.GetIndices(1)));
        // Submesh 1 must draw with the one shared line material instance, not a copy.
        Assert.Same(EdgeGen.SelectionLineMaterial, filter.GetComponent<MeshRenderer>().sharedMaterials[1]);

        // Registered meshes show their edges only while edges are on, and lose them when unregistered.
        var registered = Quad();
        EdgeGen.SetEdge(false);
        EdgeGen.RegisterMeshFilter(registered);
        // With edges off, the line submesh exists but holds no indices.
        Assert.Empty(registered.sharedMesh.GetIndices(1));
        EdgeGen.SetEdge(true);
        // 8 indices = the four outline edges, two indices each.
        Assert.Equal(8, registered.sharedMesh.GetIndices(1).Length);
        EdgeGen.UnregisterMeshFilter(registered);
        // Unregistering removes both the line submesh and its material slot.
        Assert.Equal(1, registered.sharedMesh.subMeshCount);
        Assert.Single(registered.GetComponent<MeshRenderer>().sharedMaterials);
        // EdgeGen's edge switch is static and outlives this test, so it is turned off again.
        EdgeGen.SetEdge(false);
    }

    [Fact]
    public void ARegisteredMeshSnapsToItsEdgesWhileTheyAreHidden()
    {
        Engine.NewScene();
        var filter = Quad();
        EdgeGen.SetEdge(false);
        EdgeGen.RegisterMeshFilter(filter);
        // The point lies 0.02 off the bottom edge, inside the 0.1 tolerance. It snaps onto the
        // edge even while edges are hidden.
        Assert.True(EdgeGen.SnapToEdge(filter.sharedMesh, filter.transform, new Vector3(0.5f, 0.02f, 0), 0.1f, out var snap, out _));
        Assert.Equal(new Vector3(0.5f, 0, 0), snap);
        EdgeGen.UnregisterMeshFilter(filter);
    }
}
