using System.Drawing;
using UnityEngine;
using WelmeTor.Format;
using static WelmeTor.Format.Source;
using WelmeTor.Format.Resources;
using WelmeTor.Integration.Unity;
using Material = UnityEngine.Material;
using Color = UnityEngine.Color;
#if VRC_ENABLE_RUNTIME
using WelmeTor.Format.ViewCapsule;
#endif

namespace WelmeTor.Viewer
{
	[ExecuteInEditMode]
    public class SceneExporter : MonoBehaviour
    {
        public string InputFolderName;
        public string ExportFolder = "WelmeTorConvertedAssets";
        public WelmeTor.Format.WelmeTor WelmeTorFile;
        public bool SkipExistingDuringAssetGeneration = true;
        public Scene Scene;
        private readonly MaterialConverterV2 _materialConverterV2 = new MaterialConverterV2(CreateUnityStandardShader, null);

        public static void CreateUnityStandardShader(WelmeTorMaterialData inMat, MaterialConverterV2.ResourceDependenciesForMaterial resources, Material outMaterial, BlendModePortable mode)
        {
            outMaterial.shader = Shader.Find("Standard");
            outMaterial.mainTexture = resources.MainTex;
            outMaterial.SetVector("_MainTex_ST", MaterialConverterV2.FromPortable(inMat.MainTex_ScaleAndOffset));
            SetStandardBlendingMode.SetupMaterialWithBlendMode(outMaterial, (SetStandardBlendingMode.BlendMode)mode);
            var col = MaterialConverterV2.FromPortable(inMat.Color * inMat.Tint);
            col.a = inMat.Opacity;
            outMaterial.color = col;
            outMaterial.SetFloat("_Glossiness", inMat.ReflectGlossiness);
            outMaterial.SetFloat("_Metallic", inMat.ReflectMetal);
        }

        private void LoadAndCreateScene()
        {
        }

        private Material OnRequestMaterial(Scene scene, int materialId)
        {
            var materialCreated = false;
            return _materialConverterV2.OnSceneBuilderRequestMaterial(scene, scene.WelmeTor, materialId, out materialCreated);
        }

        private void ExportGeometry()
        {
        }

        public void GenerateUnityAssets()
        {
            
        }

        private void AfterSceneLoaded()
        {
        }
        
        public void GenerateUnityAssets2()
        {
        }

        private void OnBuildStatusChange(Scene scene)
        {
        }

    }
}
