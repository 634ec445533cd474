// Stand-in for the TALSARIX lighting core's helper: the lights that scripts add during a frame (position, range,
// colour, subtractive), handed to the lighting material as arrays when the post-process renders, then cleared. No
// image is drawn; the material holds the values a shader would read.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class CameraMaterialHelper
{
    private struct AddedLight
    {
        public Vector3 position;
        public float range;
        public Color color;
    }

    private static readonly List<AddedLight> lights = new List<AddedLight>();
    private static readonly List<(Vector3, float, Color)> crosses = new List<(Vector3, float, Color)>();

    /// <summary>The position of the camera the lights are shaded for (the main camera's).</summary>
    public static Vector3 cameraPosition => Camera.main != null ? Camera.main.transform.position : Vector3.zero;
    public static Vector3 CameraPosition => cameraPosition;

    /// <summary>Whether lights were added for the frame (the post-process has something to draw).</summary>
    public static bool HasLights => lights.Count > 0;

    /// <summary>The lights added this frame.</summary>
    public static int LightCount => lights.Count;

    public static void AddLight(Vector3 position, float range, Color color, bool subtractive)
    {
        if (subtractive) color = new Color(-color.r, -color.g, -color.b, color.a);
        lights.Add(new AddedLight { position = position, range = range, color = color });
    }

    /// <summary>Physical intensity (lumen) to the shader's scale.</summary>
    public static float ConvertIntensity(float intensity) => intensity / (4f * Mathf.PI) / 1000f;

    /// <summary>An engine light's intensity to the shader's scale.</summary>
    public static float IntensityScale(float lightIntensity) => lightIntensity;

    /// <summary>An exposure value (EV100) to a linear factor.</summary>
    public static float evRescale(float ev) => Mathf.Pow(2f, ev - 3f);

    public static void DrawCross(Vector3 position, float size, Color color, bool depthTest) => crosses.Add((position, size, color));

    public static void CleanLightmap()
    {
        lights.Clear();
        crosses.Clear();
    }

    /// <summary>Hands the frame's lights to the material (_LightCount, _LightPositions: xyz and range, _LightColors) and starts the next frame's list.</summary>
    public static void ApplyLights(Camera camera, Material material)
    {
        material.SetInt("_LightCount", lights.Count);
        material.SetVectorArray("_LightPositions", lights.Select(l => new Vector4(l.position.x, l.position.y, l.position.z, l.range)).ToArray());
        material.SetVectorArray("_LightColors", lights.Select(l => (Vector4)l.color).ToArray());
        material.SetVector("_CameraPosition", camera.transform.position);
        lights.Clear();
    }
}
