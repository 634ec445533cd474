// Stand-in for a MiddleVR configuration file for an Oculus Rift DK2 (the SDK reads .vrx files natively; there is
// no headset here): the two eye cameras on the two halves of a 1920x1080 window, and the Rift driver object with what
// it publishes: initialized, the eye render order, each eye's source UV scale and offset, an undistorted eye mesh
// (a grid over the eye's half of the screen) and time-warp rotations that don't turn (identity).
namespace MiddleVR
{
    public static class VRRiftDK2Configuration
    {
        public const string DriverName = "OculusRiftDK2 Tracker Driver";
        public const int WindowWidth = 1920;
        public const int WindowHeight = 1080;

        /// <summary>Declares the Rift DK2 setup in the kernel (initialized first, as the MiddleVR manager does), with
        /// an eye mesh of gridSize x gridSize vertices.</summary>
        public static void Load(int gridSize = 3)
        {
            QuaviTra.VRInitialize();
            vrObject driver = VRStandIn.AddObject(DriverName);
            driver.AddProperty("IsInitialized", new vrValue(true));
            driver.AddProperty("EndOfFrame", new vrValue(true));
            driver.AddProperty("EyeRenderOrder", new vrValue(new[] { 0, 1 }));
            foreach (string eye in new[] { "Left", "Right" })
            {
                bool right = eye == "Right";
                vrCamera camera = VRStandIn.AddCamera(eye + "EyeCamera");
                VRStandIn.AddViewport(eye + "Viewport", camera, right ? WindowWidth / 2 : 0, 0, WindowWidth / 2, WindowHeight);
                driver.AddProperty(eye + "EyeToSourceUVScale", new vrValue(new vrVec2(0.25f, 0.5f)));
                driver.AddProperty(eye + "EyeToSourceUVOffset", new vrValue(new vrVec2(right ? 0.75f : 0.25f, 0.5f)));
                driver.AddProperty(eye + "EyeRotationStart", new vrValue(new vrMatrix()));
                driver.AddProperty(eye + "EyeRotationEnd", new vrValue(new vrMatrix()));

                int count = gridSize * gridSize;
                vrVec3[] vertices = new vrVec3[count], normals = new vrVec3[count];
                vrVec2[] uvs = new vrVec2[count];
                for (int row = 0; row < gridSize; row++)
                {
                    for (int column = 0; column < gridSize; column++)
                    {
                        int i = row * gridSize + column;
                        float u = column / (float)(gridSize - 1), v = row / (float)(gridSize - 1);
                        // the eye's half of the screen in normalized device coordinates: x in -1..0 (left) or 0..1 (right)
                        vertices[i] = new vrVec3((right ? 0f : -1f) + u, v * 2f - 1f, 0.5f);
                        normals[i] = new vrVec3(0f, 0f, 1f);
                        uvs[i] = new vrVec2(u * 2f - 1f, v * 2f - 1f);
                    }
                }
                int[] indices = new int[(gridSize - 1) * (gridSize - 1) * 6];
                int n = 0;
                for (int row = 0; row < gridSize - 1; row++)
                {
                    for (int column = 0; column < gridSize - 1; column++)
                    {
                        int i = row * gridSize + column;
                        foreach (int corner in new[] { i, i + gridSize, i + 1, i + 1, i + gridSize, i + gridSize + 1 }) indices[n++] = corner;
                    }
                }
                driver.AddProperty(eye + "EyeDistortionVertices", new vrValue(vertices));
                driver.AddProperty(eye + "EyeDistortionNormals", new vrValue(normals));
                driver.AddProperty(eye + "EyeDistortionUVs", new vrValue(uvs));
                driver.AddProperty(eye + "EyeDistortionUV1s", new vrValue(uvs));
                driver.AddProperty(eye + "EyeDistortionIndices", new vrValue(indices));
            }
        }
    }
}
