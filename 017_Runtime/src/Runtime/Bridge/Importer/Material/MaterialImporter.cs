/*
 * Provides the shared base for material importers and the context object passed to them. The base
 * holds serialized opaque, transparent and water template materials for each of the three render
 * pipelines. It detects the active pipeline at call time to return the matching template. Its
 * default Parse builds a BridgeMaterial from the material's standard JSON block, reading colour,
 * opacity and an optional main texture.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace WelmeTor.UnityApp.Bridge
{
    /// <summary>
    /// Carries both the raw JSON and the parsed BridgeMaterial, so Import can use parse results
    /// without parsing again.
    /// </summary>
    public class MaterialImporterContext : ImporterContext
    {
        public BridgeMaterial materialInfo;
        public BridgeMaterialJson materialJson;
    }

    public abstract class MaterialImporter : Importer<MaterialImporterContext>
    {
        /// <summary>
        /// Templates are assigned in the inspector. An unassigned slot makes the matching getter
        /// return null.
        /// </summary>
        [Header("BuildIn")]
        [SerializeField]
        private Material buildInOpaque;
        [SerializeField]
        private Material buildInTransparent;
        [SerializeField]
        private Material buildInWater;

        [Header("HDRP")]
        [SerializeField]
        private Material hdrpOpaque;
        [SerializeField]
        private Material hdrpTransparent;
        [SerializeField]
        private Material hdrpWater;

        [Header("URP")]
        [SerializeField]
        private Material urpOpaque;
        [SerializeField]
        private Material urpTransparent;
        [SerializeField]
        private Material urpWater;

        /// <summary>
        /// Detection is by name. There is no pipeline asset means built-in. An asset name
        /// containing "hd" means HDRP, and this is checked first, so it wins. Then "urp" in the
        /// name or "Universal" in the asset type name means URP. For example, an asset named
        /// UniversalRP-HighQuality has neither "hd" nor "urp" in its name but is still found as URP
        /// through its type name.
        /// </summary>
        public virtual RenderPipeline GetCurrentRenderPipeline()
        {
            if (GraphicsSettings.currentRenderPipeline == null)
            {
                return RenderPipeline.BuildIn;
            }

            string pipelineName = GraphicsSettings.currentRenderPipeline
                .name.ToLower();

            if (pipelineName.Contains("hd"))
            {
                return RenderPipeline.HDRP;
            }

            if (pipelineName.Contains("urp")
                || GraphicsSettings.currentRenderPipeline.GetType().Name.Contains("Universal"))
            {
                return RenderPipeline.URP;
            }

            return RenderPipeline.BuildIn;
        }

        public virtual Material GetFallbackMaterialTemplate()
        {
            return GetOpaqueMaterialTemplate();
        }

        /// <summary>
        /// Evaluated on every call, so switching pipelines at runtime changes which template later
        /// imports copy.
        /// </summary>
        public virtual Material GetOpaqueMaterialTemplate()
        {
            switch (GetCurrentRenderPipeline())
            {
                case RenderPipeline.BuildIn:
                    return buildInOpaque;
                case RenderPipeline.HDRP:
                    return hdrpOpaque;
                case RenderPipeline.URP:
                    return urpOpaque;
                default:
                    return buildInOpaque;
            }
        }

        public virtual Material GetTransparentMaterialTemplate()
        {
            switch (GetCurrentRenderPipeline())
            {
                case RenderPipeline.BuildIn:
                    return buildInTransparent;
                case RenderPipeline.HDRP:
                    return hdrpTransparent;
                case RenderPipeline.URP:
                    return urpTransparent;
                default:
                    return buildInOpaque;
            }
        }

        public virtual Material GetWaterMaterialTemplate()
        {
            switch (GetCurrentRenderPipeline())
            {
                case RenderPipeline.BuildIn:
                    return buildInWater;
                case RenderPipeline.HDRP:
                    return hdrpWater;
                case RenderPipeline.URP:
                    return urpWater;
                default:
                    return buildInWater;
            }
        }

        /// <summary>
        /// 从Bridge Material Json中实例化新的BridgeMaterial对象
        /// </summary>
        public virtual BridgeMaterial Parse(Bridge bridge,
            BridgeMaterialJson materialJson)
        {
            try
            {
                // The material name appends the id so that same-named materials stay distinct. For
                // example, name "Glass" with id 12 becomes "Glass_12".
                BridgeMaterial bridgeMaterial = new BridgeMaterial(
                    materialJson.id,
                    materialJson.name + "_" + materialJson.id);

                Color color = JsonUtility.GetValue(materialJson.standardJson,
                    Color.white,
                    new object[] { "Color" });
                // Opacity replaces whatever alpha Color carried. With 1 as the fallback, a missing
                // Opacity yields a fully opaque colour.
                color.a = JsonUtility.GetValue(materialJson.standardJson,
                    1f,
                    new object[] { "Opacity" });
                bridgeMaterial.AlbedoColor = color;

                string mainTexFileName = JsonUtility.GetValue(materialJson.standardJson,
                    (string)null,
                    new object[] { "MainTex", "TextureFileName" });
                // Null, empty or whitespace-only texture names give a material with colour only
                // and no albedo map.
                if (string.IsNullOrWhiteSpace(mainTexFileName))
                {
                    return bridgeMaterial;
                }

                bridgeMaterial.AlbedoMap = new BridgeTexture()
                {
                    FilePath = mainTexFileName,
                    ScaleAndOffset = JsonUtility.GetValue(materialJson.standardJson,
                        new Vector4(1, 1, 0, 0),
                        new object[] { "MainTex_ScaleAndOffset" })
                };

                return bridgeMaterial;
            }
            catch
            {
                // Any exception during parsing yields null rather than a partial material.
                return null;
            }
        }
    }
}
