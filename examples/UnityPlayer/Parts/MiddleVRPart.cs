using System.Globalization;
using System.Linq;
using MiddleVR;
using UnityEngine;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// 009/022 MiddleVR with an Oculus Rift DK2: the MiddleVR stand-in's Rift DK2 configuration (--grid=N vertices a side
    /// of each eye's mesh); the part makes the Unity cameras from the display manager's viewports as MiddleVR's manager
    /// does (the headset's camera, one child camera per eye with VRRiftDK2Camera) and updates the kernel each frame.
    /// The eye cameras add the VRRiftDK2CameraManager, which sets up the cameras and draws each eye's distortion mesh;
    /// the part is done when both eyes have been drawn, and prints the cameras and the draws.
    /// </summary>
    public class MiddleVRPart : IPart
    {
        private const string DistortionMaterial = "VRRiftDK2DistortionMesh";
        private GameObject _rift;

        public string Name => "MiddleVR";

        public void Start(string[] args)
        {
            var grid = int.Parse(Program.Arg(args, "--grid") ?? "3", CultureInfo.InvariantCulture);
            Screen.SetResolution(VRRiftDK2Configuration.WindowWidth, VRRiftDK2Configuration.WindowHeight, true);
            VRRiftDK2Configuration.Load(grid);
            // MiddleVR's package material (its Resources folder is not in the repository): a blank placeholder.
            Resources.Register(DistortionMaterial, new Material(Shader.Find("MiddleVR/" + DistortionMaterial)) { name = DistortionMaterial });

            _rift = new GameObject("VRRiftDK2", typeof(Camera));
            var displays = QuaviTra.VRDisplayMgr;
            for (uint i = 0; i < displays.GetViewportsNb(); i++)
            {
                var viewport = displays.GetViewportByIndex(i);
                var eye = new GameObject(viewport.GetCamera().GetName(), typeof(Camera));
                eye.transform.SetParent(_rift.transform, false);
                eye.GetComponent<Camera>().rect = new Rect(
                    viewport.GetLeft() / (float)Screen.width, 1f - (viewport.GetTop() + viewport.GetHeight()) / (float)Screen.height,
                    viewport.GetWidth() / (float)Screen.width, viewport.GetHeight() / (float)Screen.height);
                eye.AddComponent<VRRiftDK2Camera>();
            }
        }

        public bool Update(int frame)
        {
            QuaviTra.VRKernel.Update();
            var draws = Graphics.Draws.Where(d => d.Material != null && d.Material.name == DistortionMaterial).ToList();
            if (_rift.GetComponent<VRRiftDK2CameraManager>() == null || draws.Count < 2) return false;

            foreach (var camera in _rift.GetComponentsInChildren<Camera>())
            {
                System.Console.WriteLine("camera '{0}': rect {1}, depth {2}, orthographic {3}, clear {4}, culling mask {5}",
                    camera.name, camera.rect, camera.depth, camera.orthographic, camera.clearFlags, camera.cullingMask);
            }
            var material = draws[0].Material;
            System.Console.WriteLine("distortion: {0} eye draws, meshes of {1} vertices and {2} triangles; _DMScale {3}, _DMOffset {4}, _ViewportOffset {5}",
                draws.Count, draws[0].Mesh.vertexCount, draws[0].Mesh.triangles.Length / 3,
                Xy(material.GetVector("_DMScale")), Xy(material.GetVector("_DMOffset")), Xy(material.GetVector("_ViewportOffset")));
            return true;
        }

        private static string Xy(Vector4 v) => string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###})", v.x, v.y);
    }
}
