using System.Linq;
using UnityEngine;
using UnityPlayer.Parts;
using WelmeTor.UnityApp.Bridge;
using Xunit;

public class BridgeImportTests
{
    /// <summary>
    /// ended is a one-element array so the listener can set it and the test can read it.
    /// </summary>
    private static (GameObject model, bool[] ended) NewImporterScene()
    {
        Engine.NewScene();
        // Started with no arguments; the tests call Import themselves.
        new BridgePart().Start(new string[0]);
        var model = GameObject.Find("Bridge Model");
        var ended = new bool[1];
        model.GetComponent<BridgeRuntimeImporter>().OnImportEnd.AddListener(() => ended[0] = true);
        return (model, ended);
    }

    [Fact]
    public void ImportBuildsTheInstancesWithTheSchemaParsersMaterials()
    {
        var (model, ended) = NewImporterScene();
        var import = model.GetComponent<BridgeRuntimeImporter>().Import(Engine.BridgeSample);
        // The import spans frames: up to 100 are run, stopping once OnImportEnd has fired.
        PlayerLoop.RunFrames(100, () => ended[0]);
        Assert.True(ended[0]);

        Assert.Equal(new[] { "0_0", "0_1", "1_0", "2_0", "3_0" }, model.GetComponentsInChildren<MeshFilter>().Select(f => f.name).ToArray());
        var box = model.transform.Find("0_1");
        Assert.Equal(24, box.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        Assert.Equal(2, box.GetComponent<MeshFilter>().sharedMesh.subMeshCount);
        Assert.Equal(new Vector3(3, 0, 0), box.position);
        var plate = model.transform.Find("1_0");
        Assert.Equal(new Vector3(0, 2, 0), plate.position);
        Assert.Equal(new Vector3(2, 2, 2), plate.localScale);
        // Compared by angle, so neither float rounding nor the sign of the quaternion matters.
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), plate.rotation) < 0.01f);

        // Generic schema: the diffuse colour and its bitmap (found under textures/ by its file name; bottom row first).
        var materials = box.GetComponent<MeshRenderer>().sharedMaterials;
        Assert.Equal("BrickWall_1", materials[0].name);
        Assert.Equal(new Color(0.8f, 0.2f, 0.1f, 1f), materials[0].color);
        var brick = (Texture2D)materials[0].mainTexture;
        Assert.Equal(Color.red, brick.GetPixel(0, 1));
        Assert.Equal(Color.blue, brick.GetPixel(0, 0));
        // Metal schema, metal_type 3: copper.
        Assert.Equal(new Color(0.737f, 0.314f, 0.184f), materials[1].color);
        // SketchUp colours are bytes.
        Assert.Equal(new Color(0f, 128 / 255f, 1f, 1f), plate.GetComponent<MeshRenderer>().sharedMaterial.color);
        // Neither Revit nor SketchUp: the standard JSON; its opacity makes it take the transparent template.
        var glass = model.transform.Find("2_0").GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal(new Color(0.6f, 0.8f, 0.9f, 0.4f), glass.color);
        // 3000 and 2000 are Unity's Transparent and Geometry queues.
        Assert.Equal(3000, glass.renderQueue);
        Assert.Equal(2000, materials[0].renderQueue);
        // Water schema: the water template as it is (its albedo is not set from the JSON).
        var water = model.transform.Find("3_0").GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal("PondWater_5", water.name);
        Assert.Equal(Color.white, water.color);
        Assert.Equal(2001, water.renderQueue);
    }

    [Fact]
    public void AFolderWithoutMaterialsIsNotImported()
    {
        var (model, ended) = NewImporterScene();
        // The temp folder holds no Bridge materials: after five frames the import has not ended
        // and has built nothing.
        var import = model.GetComponent<BridgeRuntimeImporter>().Import(System.IO.Path.GetTempPath());
        PlayerLoop.RunFrames(5, () => ended[0]);
        Assert.False(ended[0]);
        Assert.Empty(model.GetComponentsInChildren<MeshFilter>());
    }

    [Fact]
    public void ThePlayerImportsTheFolderNamedOnItsCommandLine()
    {
        // The sample path is quoted so that a folder with spaces stays one argument.
        var output = Engine.RunPlayer("--part=Bridge --welmetor-folder-name=\"" + Engine.BridgeSample + "\"", out var exitCode);
        // On failure, the message is the player's whole output.
        Assert.True(exitCode == 0, output);
        Assert.Contains("0_1 [MeshFilter 'Mesh_0' 24 vertices, 2 sub-meshes", output);
        // The texture is reported under the path the material records, while the file is read from
        // textures/.
        Assert.Contains("material 'BrickWall_1' shader 'Standard' color RGBA(0.800, 0.200, 0.100, 1.000) texture 'C:/Materials/brick.png' 2x2", output);
        Assert.Contains("material 'Copper_2' shader 'Standard' color RGBA(0.737, 0.314, 0.184, 1.000)", output);
    }

    [Fact]
    public void AStoneMaterialsFinishGivesItsSmoothness()
    {
        // Newtonsoft accepts the unquoted names and single quotes.
        var json = Newtonsoft.Json.Linq.JObject.Parse("{Source: {Type: 'Revit'}, Data: {Appearance: {BaseSchema: {Value: 'StoneSchema'}, stone_application: {Value: 2}}}}");
        var stone = new WelmeTor.UnityApp.Bridge.RevitLit.RevitSchemaParser().Parse(new BridgeMaterialJson { id = 6, name = "Granite", rawJson = json });
        Assert.Equal(0.1f, stone.SmoothnessStrength); // matte
    }
}
