using System.IO;
using System.Linq;
using UnityEngine;
using WelmeTor.UnityApp.Bridge;
using WelmeTor.UnityApp.BridgeVeldeVo;
using Xunit;

public class VeldeVoTests
{
    /// <summary>
    /// Looked up once; Describe reads this colour from every child.
    /// </summary>
    private static readonly int AlbedoColor = Shader.PropertyToID("_AlbedoColor");

    /// <summary>The renderer's scene object, its serialized fields filled before it wakes, as the engine loads it.</summary>
    private static VeldeVo NewVeldeVo()
    {
        var go = new GameObject("VeldeVo");
        // Unity defers Awake for components added to an inactive object until SetActive(true), so
        // the fields below are set before it runs.
        go.SetActive(false);
        var veldeVo = go.AddComponent<VeldeVo>();
        veldeVo.layerXml = new TextAsset("<Layers><Node ComType=\"8714\" Name=\"Window\" /></Layers>");
        var callback = go.AddComponent<VeldeVoCallbackBase>();
        callback.opaqueMaterialTemplate = new Material(Shader.Find("Standard")) { name = "Opaque" };
        callback.transparentMaterialTemplate = new Material(Shader.Find("Standard")) { name = "Transparent", renderQueue = 3000 };
        veldeVo.callback = callback;
        go.SetActive(true);
        return veldeVo;
    }

    /// <summary>
    /// Sorted, so two scenes compare equal whatever order their children were built in.
    /// </summary>
    private static string[] Describe(VeldeVo veldeVo) => veldeVo.transform.Cast<Transform>().Select(t =>
    {
        var mesh = t.GetComponent<MeshFilter>().sharedMesh;
        var material = t.GetComponent<MeshRenderer>().sharedMaterial;
        return string.Format("{0} {1} {2} {3} {4} {5}", t.name, mesh.vertexCount, mesh.triangles.Length, t.position, material.GetColor(AlbedoColor), material.renderQueue);
    }).OrderBy(d => d).ToArray();

    [Fact]
    public void SerializeToThenSerializeFromBuildsTheSameScene()
    {
        Engine.NewScene();
        var dir = Path.Combine(Path.GetTempPath(), "veldevo-" + Path.GetRandomFileName());
        // The loaded VeldeVo is given no file: it finds the Scene/scene.vrc written here, beside
        // the Player_Data folder that dataPath names.
        Application.dataPath = Path.Combine(dir, "Player_Data");
        Directory.CreateDirectory(Path.Combine(dir, "Scene"));

        var source = NewVeldeVo();
        // Two by one pixels, red then green; the loaded texture must keep them in that order.
        var texture = new BridgeTexture("wood.png", 2, 1, Vector2.one);
        texture.SetPixel(0, Color.red);
        texture.SetPixel(1, Color.green);
        source.BridgeMaterials[1] = new BridgeMaterial(1, new Color(0.5f, 0.25f, 1f, 1f), texture);
        // Alpha 0.5, unlike material 1, whose alpha is 1.
        source.BridgeMaterials[2] = new BridgeMaterial(2, new Color(0.2f, 0.4f, 0.6f, 0.5f), null);
        var group = new BridgeSingleMaterialMeshGroup(7, 1);
        group.SingleMaterialMesh.Vertices.AddRange(new[] { Vector3.zero, Vector3.right, Vector3.up });
        group.SingleMaterialMesh.Normals.AddRange(new[] { Vector3.back, Vector3.back, Vector3.back });
        group.SingleMaterialMesh.UV.AddRange(new[] { Vector2.zero, Vector2.right, Vector2.up });
        group.SingleMaterialMesh.Triangles.AddRange(new[] { 0, 1, 2 });
        group.MeshInstances.Add(new BridgeMeshInstance(7, 1000, 1, Matrix4x4.Translate(new Vector3(1, 2, 3))));
        group.MeshInstances.Add(new BridgeMeshInstance(7, 1000, 2, Matrix4x4.identity));
        source.BridgeMeshes[7] = group;
        var pipe = new BridgeCylinder(0.1f, 2, 1504, 9);
        pipe.Points.AddRange(new[] { Vector3.zero, new Vector3(0, 0, 4), new Vector3(4, 0, 4) });
        source.BridgeCylinders.Add(pipe);
        source.SerializeTo(Path.Combine(dir, "Scene", "scene.vrc"));
        // Serialized first, then built: Describe reads the children that AfterEnd creates.
        source.callback.AfterEnd();
        var built = Describe(source);
        // Destroyed at once, so only the loaded copy's children remain to be counted.
        Object.DestroyImmediate(source.gameObject);

        var loaded = NewVeldeVo();
        // Loading spans frames: up to 10 are run, stopping once the first child appears.
        PlayerLoop.RunFrames(10, () => loaded.transform.childCount > 0);

        // Built from the two instances of mesh 7 and the pipe.
        Assert.Equal(3, built.Length);
        Assert.Equal(built, Describe(loaded));
        var wood = (Texture2D)loaded.callback.GetUnityMaterial(1).GetTexture("_AlbedoMap");
        Assert.Equal(new[] { Color.red, Color.green }, wood.GetPixels());
    }
}
