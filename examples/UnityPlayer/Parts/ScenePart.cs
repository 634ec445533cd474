using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using WelmeTor.Integration.Unity;
using WelmeTor.Integration.Unity.CommandLine;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// 020 scene building: the app's arguments (--welmetor-folder-name=DIR, a project that the optimizer has cached)
    /// go through CommandLine.Options; the project is opened and a Scene component builds it, asking for each
    /// material as the app does (here a plain Standard material of the format material's colour). The part is done
    /// when the build reports Finish; it then prints each layer's GameObject with its mesh count.
    /// </summary>
    public class ScenePart : IPart
    {
        private Scene _scene;
        private bool _finished;

        public string Name => "Scene";

        public void Start(string[] args)
        {
            var options = Options.Parse(args);
            if (options?.FolderName == null)
            {
                throw new ArgumentException("--welmetor-folder-name=DIR names the project to build.");
            }
            var error = WelmeTor.Format.WelmeTor.Open(new DirectoryInfo(options.FolderName), out var welmetor);
            if (error != null)
            {
                throw new ArgumentException(error.ToString());
            }

            _scene = new GameObject("Scene").AddComponent<Scene>();
            var materials = new Dictionary<int, Material>();
            _scene.OnRequestMaterial = (scene, id) =>
            {
                if (!materials.TryGetValue(id, out var material))
                {
                    scene.WelmeTor.GetMaterial(out var source, id);
                    var color = source?.StandardData?.Color;
                    materials[id] = material = new Material(Shader.Find("Standard"))
                    {
                        name = source?.Name ?? id.ToString(),
                        color = color == null ? Color.white : new Color(color.r, color.g, color.b, color.a)
                    };
                }
                return material;
            };
            _scene.OnBuildStatusChange = scene => _finished |= scene.BuildStatus == Scene.BuildStatuses.Finish;
            _scene.Build(welmetor);
        }

        public bool Update(int frame)
        {
            if (!_finished)
            {
                return false;
            }
            Console.WriteLine("Layers: " + string.Join(", ", _scene.GetLayers()));
            foreach (var root in new[] { _scene.RenderringMesh, _scene.InspectionMesh, _scene.PrefabMesh })
            {
                foreach (Transform layer in root.transform)
                {
                    Console.WriteLine("  {0}/{1}: {2} meshes{3}", root.name, layer.name, layer.GetComponentsInChildren<MeshFilter>(true).Length,
                        layer.gameObject.activeSelf ? "" : " (hidden)");
                }
            }
            return true;
        }
    }
}
