using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityPlayer.Parts;
using WelmeTor.Integration.Unity;
using Xunit;

public class SceneTests
{
    [Fact]
    public void ThePlayerBuildsTheOptimizedProjectLayerByLayer()
    {
        var exitCode = Engine.Run("UnityPlayer.exe", "--part=Scene --welmetor-folder-name=\"" + Engine.HouseProject + "\"", out var output);
        Assert.True(exitCode == 0, output);
        Assert.Contains("Layers: Roof, Walls", output);
        Assert.Contains("Renderring Mesh/Walls: 2 meshes", output);
        Assert.Contains("Renderring Mesh/Roof: 2 meshes", output);
        Assert.Contains("material 'brick' shader 'Standard'", output);
    }

    [Fact]
    public void HidingALayerOrAnObjectChangesWhatRenders()
    {
        Engine.NewScene();
        var part = new ScenePart();
        part.Start(new[] { "--welmetor-folder-name=" + Engine.HouseProject });
        PlayerLoop.RunFrames(2000, () => part.Update(Time.frameCount), 1);
        var scene = Object.FindObjectOfType<Scene>();
        Assert.Equal(Scene.BuildStatuses.Idle, scene.BuildStatus);
        Assert.Equal(100, scene.Progress);

        var roof = scene.RenderringMesh.transform.Find("Roof").GetComponentInChildren<MeshRenderer>();
        var walls = scene.RenderringMesh.transform.Find("Walls").GetComponentInChildren<MeshRenderer>();
        scene.SetLayerVisibility("Roof", false);
        Assert.False(scene.GetLayerVisibility("Roof"));
        Assert.False(roof.isVisible);
        Assert.True(walls.isVisible);
        scene.SetLayerVisibility("Roof", true);
        Assert.True(roof.isVisible);

        // Each group (an OBJ group: the walls, the roof) is an object: hiding one collapses its vertices in the
        // rendered mesh and leaves the other's; unhiding puts them back.
        var wallMesh = walls.GetComponent<MeshFilter>().sharedMesh;
        var roofMesh = roof.GetComponent<MeshFilter>().sharedMesh;
        var wallVertices = wallMesh.vertices;
        var roofVertices = roofMesh.vertices;
        var groups = Enumerable.Range(0, 10).Where(id => VertexLookUp.LookUpVertexRanges(id, out _)).ToList();
        Assert.Equal(2, groups.Count);
        foreach (var group in groups)
        {
            Assert.True(scene.TryHideObject(group));
            var hiddenWalls = wallMesh.vertices.All(v => v == Vector3.zero);
            var hiddenRoof = roofMesh.vertices.All(v => v == Vector3.zero);
            Assert.True(hiddenWalls != hiddenRoof);
            Assert.True(scene.TryUnhideObject(group));
            Assert.Equal(wallVertices, wallMesh.vertices);
            Assert.Equal(roofVertices, roofMesh.vertices);
        }
        Assert.False(scene.TryHideObject(-5));
    }

    [Fact]
    public void AGroupInSeveralInspectionMeshesGetsTheMaterialIdsOfEach()
    {
        Engine.NewScene();
        var scene = new GameObject("Scene").AddComponent<Scene>();
        scene.GroupIdMeshDictionary[7] = new[] { 3, 4 }.Select(materialId =>
        {
            var mesh = new MeshContainer();
            mesh.MeshContainers.Add(new SubMeshContainer(0) { MaterialIds = { materialId } });
            return new KeyValuePair<LayerController, InspectionGameObjectContainer>(null, new InspectionGameObjectContainer { GroupId = 7, MeshContainer = mesh });
        }).ToList();
        Assert.True(scene.TryGetMaterialIds(7, out var materialIds));
        Assert.Equal(new[] { 3, 4 }, materialIds.Select(ids => ids.Single()));
    }
}
