using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using WelmeTor.UnityApp;
using WelmeTor.UnityApp.Cave;
using Object = UnityEngine.Object;
using static UnityPlayer.Parts.ViewerUserRig;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// The viewer's cameras and displays beside the desktop camera: the user prefab's cave rig (User.CaveRig: the default
    /// cave adapter with the CaveCameraController and one SingleCaveCameraController per wall, each with its two eye
    /// cameras), the desktop avatar under the user's desktop camera (DesktopAvatarController), and the scene's
    /// CaveManager with its adapter prefabs (the user's cave rig, the Igloo and the MiddleVR adapters) and the
    /// XRDeviceManager. The app decides from the launcher's cave settings (cave.dat) and its arguments (--cave, --mvr,
    /// --igloo) which adapter runs; the part prints what it set up and, after each key, where the cameras are.
    /// </summary>
    public static class ViewerCave
    {
        private static bool _cave;

        public static void Build(GameObject user, string[] args)
        {
            _cave = args.Any(a => a.ToLower() == "--cave");
            var userScript = user.GetComponent<User>();
            if (_cave)
            {
                // the engine has one display per monitor, as a CAVE's machine has one per wall
                try
                {
                    Display.SetDisplays(System.Windows.Forms.Screen.AllScreens.Select(s => (s.Bounds.Width, s.Bounds.Height)));
                }
                catch (TypeInitializationException)
                {
                    throw new ArgumentException("--cave needs the machine's screens: run the player on an X display (xvfb-run).");
                }
                // MiddleVR's manager in the adapter's prefab starts the MiddleVR kernel with the CAVE's configuration
                if (args.Any(a => a.ToLower() == "--mvr")) QuaviTra.VRInitialize();
            }

            // the cave rig: off until User.Start turns it on for a CAVE driven by the default adapter
            var rig = Child(user, "Cave Rig");
            rig.SetActive(false);
            var adapter = userScript.CaveRig = rig.AddComponent<VRCDefaultCaveAdapter>();
            Set(adapter, "Cam", userScript.KBCam);
            var cameras = Child(rig, "Cave Cameras", typeof(MouseWrapperScript));
            var controller = cameras.AddComponent<CaveCameraController>();
            controller.leftUICam = Child(cameras, "Left UI Camera", typeof(Camera)).GetComponent<Camera>();
            controller.rightUICam = Child(cameras, "Right UI Camera", typeof(Camera)).GetComponent<Camera>();
            controller.leftUICam.enabled = controller.rightUICam.enabled = false;
            foreach (CaveScreenType type in Enum.GetValues(typeof(CaveScreenType)))
            {
                var wall = Child(cameras, type + " Wall").AddComponent<SingleCaveCameraController>();
                wall.ScreenType = type;
                wall.Left = Child(wall.gameObject, "Left Eye", typeof(Camera)).GetComponent<Camera>();
                wall.Right = Child(wall.gameObject, "Right Eye", typeof(Camera)).GetComponent<Camera>();
                wall.Left.targetDisplay = wall.Right.targetDisplay = (int)type;
                wall.ObserverCamera = Child(wall.gameObject, "Observer Camera", typeof(Camera)).GetComponent<Camera>();
                wall.RenderTextureCamera = Child(wall.gameObject, "Render Texture Camera", typeof(Camera)).GetComponent<Camera>();
                wall.Quad = Child(wall.gameObject, "Quad", typeof(MeshFilter), typeof(MeshRenderer));
                wall.Quad.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture")) { name = "Cave wall" };
            }

            // the desktop avatar (head, body and name tag) goes with the user's desktop camera
            var avatar = Child(userScript.KBCam.gameObject, "Desktop Avatar").AddComponent<DesktopAvatarController>();
            avatar._head = Child(avatar.gameObject, "Head", typeof(MeshFilter), typeof(MeshRenderer));
            avatar._body = Child(avatar.gameObject, "Body", typeof(MeshFilter), typeof(MeshRenderer));
            foreach (var part in new[] { avatar._head, avatar._body })
                part.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Desktop avatar" };
            avatar._nameTag = Child(avatar.gameObject, "Name Tag").transform;
            Child(avatar._nameTag.gameObject, "Name", typeof(TMPro.TextMeshPro));
            Set(avatar, "_modelTrans", avatar.transform);

            // the scene's CaveManager and its adapter prefabs (assets under an inactive holder, which run no scripts)
            var prefabs = new GameObject("Cave adapters (prefabs)");
            prefabs.SetActive(false);
            var igloo = Child(prefabs, "Igloo Cave Adapter").AddComponent<VRCIglooCaveAdapter>();
            Set(igloo, "_camTransform", Child(igloo.gameObject, "Igloo Camera", typeof(Camera)).transform);
            var mvr = Child(prefabs, "MiddleVR Cave Adapter").AddComponent<VRCMVRCaveAdapter>();
            var manager = new GameObject("CaveManager");
            manager.SetActive(false);
            var caveManager = manager.AddComponent<CaveManager>();
            Set(caveManager, "_default", adapter);
            Set(caveManager, "_igloo", igloo);
            Set(caveManager, "_mvr", mvr);
            manager.SetActive(true);
            new GameObject("XRDeviceManager").AddComponent<XRDeviceManager>();
        }

        /// <summary>Once the local user is in the model: the XR or desktop path, and what the CAVE's adapter set up.</summary>
        public static void PrintStart(User user)
        {
            Console.WriteLine("[xr] XR device present: {0}; the user's device '{1}': XR rig {2}, XR camera {3}, desktop user {4}",
                XRDeviceManager.HasXR(), user.DeviceName, On(user.XRRig.gameObject), On(user.XRCam.gameObject), On(user.DesktopUserInstance.gameObject));
            var settings = GlobalData.Settings.caveSettings;
            if (!_cave && !settings.IsActive) return;
            var sceneBuilder = WelmeTor.Viewer.SceneBuilderManager.Instance;
            if (sceneBuilder != null)
                Console.WriteLine("[cave] SceneBuilderManager read cave {0}, left wall {1}, right wall {2}, native stereo {3}, {4}x{5}",
                    sceneBuilder.Cave, sceneBuilder.LeftWall, sceneBuilder.RightWall, sceneBuilder.NativeStereo, sceneBuilder.ResoWidth, sceneBuilder.ResoHeight);
            var manager = CaveManager.Instance;
            Console.WriteLine("[cave] cave.dat: active {0}, left screen {1}, right screen {2}, wall width {3}, distance to wall {4}; CaveManager {5}",
                settings.IsActive, settings.ScreenLeft, settings.ScreenRight, settings.WallWidth, settings.DistanceToWall,
                manager == null ? "gone (no CAVE)" : "adapter " + (manager.UsingMVR ? "MiddleVR" : manager.UsingIgloo ? "Igloo" : "default"));
            if (manager == null) return;
            var controller = CaveCameraController.CaveCams;
            if (manager.UsingMVR || manager.UsingIgloo)
            {
                Console.WriteLine("[cave] user's cave rig {0}; {1}", On(user.CaveRig.gameObject), Adapters());
                return;
            }
            var mouse = controller.GetComponent<MouseWrapperScript>();
            Console.WriteLine("[cave] {0} displays ({1}); {2} walls ({3}), each {4}x{5} of the {6}x{7} screen, min screen id {8}, native stereo {9}, mouse over {10} screens of half width {11}",
                Display.displays.Length, string.Join(", ", Display.displays.Select(d => d.renderingWidth + "x" + d.renderingHeight + (d.active ? "" : " (off)"))),
                controller.Cams.Length, string.Join(", ", controller.Cams.Select(c => c.ScreenType)), controller.SingleWidth, controller.SingleHeight,
                Screen.width, Screen.height, controller.MinScreenId, controller.NativeStereo, mouse.ScreenCount, mouse.HalfScreenWidth);
            foreach (var wall in controller.Cams)
            {
                Console.WriteLine("[cave]   {0} wall turned {1}, {2:0.##} m away, half width {3:0.##} m: left eye {4} fov {5:0.#}, right eye {6} fov {7:0.#}, {8:0.###} m apart",
                    wall.ScreenType, wall.transform.localEulerAngles, wall.WallDistance, wall.ScreenHalfWidth, wall.Left.rect, wall.Left.fieldOfView, wall.Right.rect,
                    wall.Right.fieldOfView, Vector3.Distance(wall.Left.transform.position, wall.Right.transform.position));
            }
            // the mouse in the middle of each screen: the camera that its ray goes through
            Console.WriteLine("[cave] mouse on the screens goes to the cameras: {0}", string.Join(", ", controller.Cams.Select((c, i) => controller.SingleWidth * (i + 0.5f))
                .Select(x => "x " + x + " " + controller.GetCamera(new Vector3(x, 540)).transform.parent.name + "/" + controller.GetCamera(new Vector3(x, 540)).name)));
        }

        /// <summary>After each move: where the desktop avatar and the CAVE's cameras are.</summary>
        public static void PrintMove(User user)
        {
            var avatar = user.GetComponentInChildren<DesktopAvatarController>(true);
            Console.WriteLine("[avatar] {0}: head at {1} looking {2}, body turned {3}, name tag '{4}' on layer {5}",
                avatar._head.activeSelf ? "shown" : "hidden", avatar._head.transform.position, avatar._head.transform.forward, avatar._body.transform.eulerAngles,
                avatar._nameTag.GetComponentInChildren<TMPro.TextMeshPro>(true).text, LayerMask.LayerToName(avatar._head.layer));
            var manager = CaveManager.Instance;
            if (manager == null) return;
            if (manager.UsingMVR || manager.UsingIgloo)
            {
                Console.WriteLine("[cave] {0}", Adapters());
                return;
            }
            var controller = CaveCameraController.CaveCams;
            Console.WriteLine("[cave] cameras at {0} turned {1}: {2}", controller.transform.position, controller.transform.eulerAngles,
                string.Join("; ", controller.Cams.Select(c => c.ScreenType + " left eye at " + c.Left.transform.position + " looking " + c.Left.transform.forward)));
        }

        private static string Adapters()
        {
            var igloo = Object.FindObjectOfType<VRCIglooCaveAdapter>();
            if (igloo != null)
            {
                var camera = igloo.GetComponentInChildren<Camera>();
                return string.Format("Igloo adapter: {0} Joy-Con devices, its camera at {1} turned {2}", igloo.GetType().GetField("numDevice", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(igloo), camera.transform.position, camera.transform.eulerAngles);
            }
            var mvr = Object.FindObjectOfType<VRCMVRCaveAdapter>();
            return string.Format("MiddleVR adapter: joystick {0}, at {1} turned {2}, drives the desktop camera {3} (desktop camera rendering: {4})",
                VRCMVRCaveAdapter.Joystick == null ? "none" : "present", mvr.transform.position, mvr.transform.eulerAngles,
                DesktopCameraController.Instance.UpdateOverride != null, DesktopCameraController.Instance.Cam.enabled);
        }

        private static string On(GameObject go) => go == null ? "gone" : go.activeSelf ? "on" : "off";
    }
}
