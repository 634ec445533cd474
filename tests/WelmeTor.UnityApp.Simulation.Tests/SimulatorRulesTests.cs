using System;
using System.Collections.Generic;
using System.Linq;
using GPUInstancer;
using UnityEngine;
using WelmeTor.UnityApp.Simulation;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The rules the jobs rest on: when placed assets go to and from GPU instancing, how a video path shares its time.</summary>
public class SimulatorRulesTests : IDisposable
{
    public SimulatorRulesTests()
    {
        PlayerLoop.Initialize();
    }

    public void Dispose()
    {
        foreach (var root in Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null))
            Object.DestroyImmediate(root.gameObject);
    }

    [Fact]
    public void PlacedCopiesAreUnityMeshesUpToTheThresholdAndReturnToThemWhenOneIsRemovedFromTheGpu()
    {
        var go = new GameObject("Instancer");
        GPUInstancerPrefabManager gpu = go.AddComponent<GPUInstancerPrefabManager>();
        InstancerManager manager = go.AddComponent<InstancerManager>();
        var prefab = new GameObject("Barrier");
        var parent = new GameObject("Assets").transform;
        var placed = new List<SceneGameObjectInstancer>();
        for (int i = 0; i < manager.userInstancerNum; i++)
            placed.Add(manager.InstantiateInstancer(prefab, new Vector3(i, 0, 0), Quaternion.identity, Vector3.one, parent));
        Assert.All(placed, p => Assert.Contains("_UnityMeshRender_", p.name));
        Assert.Empty(gpu.prototypeList);

        placed.Add(manager.InstantiateInstancer(prefab, Vector3.zero, Quaternion.identity, Vector3.one, parent));
        GPUInstancerPrefabPrototype prototype = Assert.IsType<GPUInstancerPrefabPrototype>(Assert.Single(gpu.prototypeList));
        Assert.Equal(placed.Count, gpu.instances[prototype].Count);
        Assert.All(placed, p => Assert.Contains("_GPUIRender_", p.name));

        manager.RemoveInstancerIfNeed(placed[3]);
        Assert.Empty(gpu.prototypeList);
        Assert.All(placed.Where(p => p != placed[3]), p => Assert.Contains("_UnityMeshRender_", p.name));
    }

    [Fact]
    public void AVideoPathSharesItsTimeBetweenNodesByTheirCountAndTheirSegmentsLengths()
    {
        new GameObject("CurvyCameraPaths");
        var path = new VideoPathData(10f);
        foreach (var p in new[] { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 0) })
            path.Nodes.AddLast(new VideoNodeData { cameraTransformValues = new TransformValue(p, Quaternion.identity, Vector3.one), targetTransformValues = p + Vector3.forward });
        path.RebuildPathsMike();
        float[] starts = path.Nodes.Select(n => n.startPlayingProgress).ToArray();
        // Half the time goes evenly to the two steps, half by length: all of it to the 10 m step; the step that
        // doesn't move takes only its even share.
        Assert.Equal(0f, starts[0], 3);
        Assert.Equal(0.75f, starts[1], 3);
        Assert.Equal(1f, starts[2], 3);
        Assert.Equal(10f, path.CameraPath.Length, 1);
    }
}
