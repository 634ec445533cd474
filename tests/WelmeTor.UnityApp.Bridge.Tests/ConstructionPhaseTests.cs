using UnityEngine;
using WelmeTor.UnityApp.Bridge;
using Xunit;

public class ConstructionPhaseTests
{
    [Fact]
    public void AnObjectsDatesAndExtentGoIntoItsPixelOfTheTimeTexture()
    {
        Engine.NewScene();
        var go = new GameObject("column");
        // The mesh spans y 0..3; placed at y 10, its world extent is 10..13, which are the pixel's
        // blue and alpha.
        var mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, new Vector3(0, 3, 0) }, triangles = new[] { 0, 1, 2 } };
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        go.AddComponent<MeshRenderer>();
        go.transform.position = new Vector3(0, 10, 0);
        var phase = go.AddComponent<AutoCombineRenderProxy>();

        phase.SetAnimationTypeAndDate(AnimationType.Y, new Date(2024, 3, 1), new Date(2024, 3, 31), true);

        // The proxy writes the object's dates into a global texture, and uv4 points at its pixel.
        var texture = (Texture2D)Shader.GetGlobalTexture("_ConstructionPhaseTimeTex");
        var uv = mesh.uv4[0];
        var pixel = texture.GetPixel(Mathf.RoundToInt(uv.x * texture.width), Mathf.RoundToInt(uv.y * texture.height));
        Assert.Equal(new Color(new Date(2024, 3, 1).Timestamps, new Date(2024, 3, 31).Timestamps, 10f, 13f), pixel);
        // Timestamps counts days from the Unix epoch: 19723 days reach the start of 2024, and
        // January's 31 plus February's 29 give 19783.
        Assert.Equal(19783, new Date(2024, 3, 1).Timestamps);
        Assert.Equal(new Date(2024, 3, 1), Date.FromTimestamps(19783));
        Assert.True(new Date(2024, 2, 29) < new Date(2024, 3, 1));
        // A year after a leap day falls back to 28 February.
        Assert.Equal(new Date(2025, 2, 28), new Date(2024, 2, 29).AddYears(1));
    }
}
