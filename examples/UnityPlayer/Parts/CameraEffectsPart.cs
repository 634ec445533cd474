using System;
using System.Linq;
using BeautifyHDRP;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Object = UnityEngine.Object;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// 005's camera effects: the main camera holds the CTAA effects (CTAAVR_VIVE with its velocity pass and shader,
    /// CTAAVR_OCULUS, CTAAVelocity_Oculus), CascadedPCFShadow and CustomForwardLightSystem; a point light holds
    /// UL_FastGI, UL_RayTracedGI and CustomForwardLight, with a UL_FastLight beside it and a UL_Manager; a moving cube is
    /// tagged for CTAA's per-object motion (DynamicObjectTag); a volume's profile holds the HDRP post-processes
    /// CTAA_HDRP, TALSARIX_Lighting and Beautify (BeautifySettings blinks its vignette). The part plays HDRP's part: each
    /// frame it renders the volume's custom post-processes (Setup once, then Render from the camera's colour into its
    /// output).
    /// --add=A,B adds 005's demo and debug scripts by class name to a "Demo" object (e.g. SimpleRotate,LerpMover).
    /// --frames-to-run=N (default 5). It prints, per frame, the lights handed to TALSARIX_Lighting, the draws and the
    /// camera jitter the frame renders with.
    /// </summary>
    public class CameraEffectsPart : IPart
    {
        private int _frames;
        private Camera _camera;
        private Volume _volume;
        private RTHandle _source, _destination;
        private Transform _cube;
        private JitterProbe _jitter;

        /// <summary>Reads the left eye's projection jitter that the frame renders with (after the effects' OnPreCull; their velocity passes reset it).</summary>
        private class JitterProbe : MonoBehaviour
        {
            public float M02;
            private void OnPreRender() => M02 = GetComponent<Camera>().GetStereoProjectionMatrix(Camera.StereoscopicEye.Left).m02;
        }

        public string Name => "CameraEffects";

        public void Start(string[] args)
        {
            _frames = int.Parse(Program.Arg(args, "--frames-to-run") ?? "5");
            _camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            _camera.transform.position = new Vector3(0, 2, -10);
            foreach (var effect in new[] { typeof(CTAAVR_VIVE), typeof(CTAAVR_OCULUS), typeof(CTAAVelocity_Oculus), typeof(CascadedPCFShadow), typeof(CustomForwardLightSystem) })
                _camera.gameObject.AddComponent(effect);
            _camera.GetComponent<CTAAVR_Velocity_OPENVR>().velocityShader = Shader.Find("Hidden/CTAAVR_Velocity_OPENVR");
            _jitter = _camera.gameObject.AddComponent<JitterProbe>();

            new GameObject("UL_Manager").AddComponent<UL_Manager>();
            var light = new GameObject("Point Light").AddComponent<Light>();
            light.type = LightType.Point;
            light.range = 10;
            light.transform.position = new Vector3(0, 3, 0);
            light.gameObject.AddComponent<UL_FastGI>();
            light.gameObject.AddComponent<UL_RayTracedGI>();
            light.gameObject.AddComponent<CustomForwardLight>();
            var fast = new GameObject("Fast Light").AddComponent<UL_FastLight>();
            fast.transform.position = new Vector3(2, 1, 0);

            _cube = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
            _cube.name = "Moving Cube";
            _cube.gameObject.AddComponent<DynamicObjectTag>();

            _volume = new GameObject("Volume").AddComponent<Volume>();
            _volume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
            _volume.profile.Add<CTAA_HDRP>();
            _volume.profile.Add<TALSARIX_Lighting>().intensity.Override(1f);
            _volume.profile.Add<Beautify>();
            _volume.gameObject.AddComponent<BeautifySettings>();
            BeautifySettings.Blink(0.05f);

            var demo = (Program.Arg(args, "--add") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (demo.Length > 0)
            {
                var go = new GameObject("Demo");
                foreach (var name in demo)
                {
                    var type = typeof(UL_Manager).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(MonoBehaviour).IsAssignableFrom(t))
                        ?? throw new ArgumentException("No script " + name + " in WelmeTor.UnityApp.Extras");
                    go.AddComponent(type);
                }
            }
            _source = RTHandles.Alloc(Vector2.one, name: "Camera Color");
            _destination = RTHandles.Alloc(Vector2.one, name: "Camera Output");
        }

        public bool Update(int frame)
        {
            _cube.position = new Vector3(frame * 0.1f, 0, 0);
            var hdCamera = new HDCamera(_camera);
            var lights = CameraMaterialHelper.LightCount;
            foreach (var effect in _volume.profile.components.OfType<CustomPostProcessVolumeComponent>())
            {
                if (frame == 1) effect.Setup();
                if (effect is IPostProcessComponent post && !post.IsActive()) continue;
                effect.Render(new CommandBuffer(), hdCamera, _source, _destination);
                Console.WriteLine("Frame {0}: {1} ({2}) rendered: {3}", frame, effect.GetType().Name, effect.injectionPoint, _destination.rt.name);
            }
            Console.WriteLine("Frame {0}: {1} lights added for TALSARIX_Lighting, {2} draws, vignette blink {3:F2}, camera jitter {4}",
                frame, lights, Graphics.Draws.Count, _volume.profile.components.OfType<Beautify>().First().vignettingBlink.value,
                _jitter.M02.ToString("F5"));
            if (frame < _frames) return false;
            foreach (var effect in _volume.profile.components.OfType<CustomPostProcessVolumeComponent>()) effect.Cleanup();
            return true;
        }
    }
}
