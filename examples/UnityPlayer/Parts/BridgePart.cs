using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using WelmeTor.UnityApp.Bridge;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// 017 Bridge runtime import: the scene holds an AutoCombiner and the model GameObject with BridgeRuntimeImporter
    /// (run on demand) and WelmeTorModelImporter, which imports the folder given by --welmetor-folder-name=DIR when it
    /// wakes. Their serialized fields are filled first, as the engine does when it loads a scene: the Default Material
    /// Importer asset with blank Standard-shader templates (the art is not here; they differ only by render queue:
    /// opaque 2000, water 2001, transparent 3000), and the import events.
    /// The part is done a frame after OnImportEnd (so that the AutoCombiner has combined the new renderers).
    /// </summary>
    public class BridgePart : IPart
    {
        private int _endedAtFrame = -1;

        public string Name => "Bridge";

        public void Start(string[] args)
        {
            new GameObject("AutoCombiner", typeof(AutoCombiner));

            var model = new GameObject("Bridge Model");
            model.SetActive(false);
            var importer = model.AddComponent<BridgeRuntimeImporter>();
            importer.executionType = RuntimeImporterExecutionType.Demand;
            var materialImporter = ScriptableObject.CreateInstance<DefaultMaterialImporter>();
            foreach (var field in new[] { "buildInOpaque", "buildInTransparent", "buildInWater" })
            {
                var template = new Material(Shader.Find("Standard")) { name = field, renderQueue = field == "buildInTransparent" ? 3000 : field == "buildInWater" ? 2001 : 2000 };
                typeof(MaterialImporter).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(materialImporter, template);
            }
            importer.modelImportSettings = ScriptableObject.CreateInstance<BridgeModelImportSettings>();
            importer.modelImportSettings.modelImportSettings = new ModelImportSettings { materialImporter = materialImporter };
            importer.OnImportBegin = new UnityEvent();
            importer.OnImportProgress = new UnityEvent<float>();
            importer.OnImportEnd = new UnityEvent();
            importer.OnImportProgress.AddListener(progress => Debug.Log(string.Format("Import progress {0:P0}", progress)));
            importer.OnImportEnd.AddListener(() => _endedAtFrame = Time.frameCount);
            model.AddComponent<WelmeTorModelImporter>();
            model.SetActive(true);
        }

        public bool Update(int frame)
        {
            return _endedAtFrame >= 0 && Time.frameCount > _endedAtFrame;
        }
    }
}
