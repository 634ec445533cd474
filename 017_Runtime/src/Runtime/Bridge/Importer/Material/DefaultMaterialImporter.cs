/*
 * Turns a material record from the bridge into a Unity material. Parsing tries three schemas in
 * turn: the Revit parser, then the SketchUp parser, then the base standard-JSON parser. Import
 * then picks a water, transparent or opaque template for the active render pipeline and copies it.
 * It writes each colour, value and texture into the first matching shader property the copy
 * exposes, and adds a per-material vertex offset. The finished material is handed back through the
 * context's importedAsset callback.
 */
using System.Linq;
using UnityEngine;
using WelmeTor.UnityApp.Bridge.RevitLit;

namespace WelmeTor.UnityApp.Bridge
{
    [CreateAssetMenu(
        fileName = "Default Material Importer",
        menuName = "WelmeTor/Bridge/Default Material Importer")]
    public class DefaultMaterialImporter : MaterialImporter
    {
        /// <summary>
        /// Each importer asset creates one instance of each parser and reuses it for every material
        /// it parses.
        /// </summary>
        private readonly RevitSchemaParser _revitParser = new RevitSchemaParser();
        private readonly SketchupSchemaParser _sketchupParser = new SketchupSchemaParser();

        /// <summary>
        /// The order is a priority chain: a non-null result from the Revit parser wins, then the
        /// SketchUp parser, and only when both return null does the base class parse the standard
        /// JSON. The base parse itself returns null if it throws.
        /// </summary>
        public override BridgeMaterial Parse(Bridge bridge, BridgeMaterialJson materialJson)
        {
            BridgeMaterial m = _revitParser.Parse(materialJson);
            if (m != null)
            {
                return m;
            }

            m = _sketchupParser.Parse(materialJson);

            return m ?? base.Parse(bridge, materialJson);
        }

        /// <summary>
        /// Reads ctx.materialInfo, so Parse must have filled it before this runs. Every path
        /// reports exactly one material through ctx.importedAsset and returns true.
        /// </summary>
        public override bool Import(MaterialImporterContext ctx)
        {
            BridgeMaterial m = ctx.materialInfo;
            if (m.ShaderType == BridgeShaderType.WaterShader)
            {
                // Water materials are a plain copy of the water template, renamed. No colours,
                // textures or vertex offset are applied to them.
                Material mm = new Material(GetWaterMaterialTemplate()) { name = m.Name };
                ctx.importedAsset(mm);
                return true;
            }

            // The alpha threshold picks the template. For example, an albedo alpha of 0.9 gives
            // the transparent template, while 0.95 or 1.0 gives the opaque one.
            Material mMaterial = (m.AlbedoColor.a < 0.95f) ?
                new Material(GetTransparentMaterialTemplate()) :
                new Material(GetOpaqueMaterialTemplate());

            mMaterial.name = m.Name;
            SetAlbedo(mMaterial, ctx);
            SetZFightingVertexOffset(mMaterial, ctx);
            // importedAsset is called only after all properties are set, so whoever receives the
            // material gets it fully configured.
            ctx.importedAsset(mMaterial);
            return true;
        }

        /// <summary>
        /// Each channel follows one pattern. It lists candidate shader property names, takes the
        /// first one the material HasProperty reports, and sets the value. It silently skips the
        /// channel if none match, so templates that lack a property simply ignore that input.
        /// </summary>
        private void SetAlbedo(Material m, MaterialImporterContext ctx)
        {
            BridgeMaterial bm = ctx.materialInfo;

            // TintColor
            string propName = new[]
            {
                "_TintColor",
            }.FirstOrDefault(m.HasProperty);
            if (!string.IsNullOrEmpty(propName))
            {
                m.SetColor(propName, bm.TintColor);
            }

            // AlbedoColor
            propName = new[]
            {
                "_Color",
                "_AlbedoColor",
            }.FirstOrDefault(m.HasProperty);
            if (!string.IsNullOrEmpty(propName))
            {
                m.SetColor(propName, bm.AlbedoColor);
            }

            // AlbedoColorAmount
            propName = new[]
            {
                "_AlbedoColorAmount",
            }.FirstOrDefault(m.HasProperty);
            if (!string.IsNullOrEmpty(propName))
            {
                m.SetFloat(propName, bm.AlbedoColorAmount);
            }

            // Albedo
            propName = new[]
            {
                "_MainTex",
                "_AlbedoMap",
            }.FirstOrDefault(m.HasProperty);
            if (!string.IsNullOrEmpty(propName))
            {
                SetTexture(m, bm.AlbedoMap, propName, ctx);
            }

            // BumpMap
            if (bm.BumpMap != null && bm.BumpMap.TextureType == BridgeTextureType.NormalMap)
            {
                // Normal map and strength are written only when the bump texture is tagged as a
                // normal map. Any other bump texture type is ignored entirely.
                propName = new[]
                {
                    "_NormalMap",
                }.FirstOrDefault(m.HasProperty);
                if (!string.IsNullOrEmpty(propName))
                {
                    SetTexture(m, bm.BumpMap, propName, ctx);
                }

                propName = new[]
                {
                    "_NormalValue",
                }.FirstOrDefault(m.HasProperty);
                if (!string.IsNullOrEmpty(propName))
                {
                    m.SetFloat(propName, bm.BumpStrength);
                }
            }

            // MetallicMap
            propName = new[]
            {
                "_MetallicMap",
            }.FirstOrDefault(m.HasProperty);
            if (!string.IsNullOrEmpty(propName))
            {
                SetTexture(m, bm.MetallicMap, propName, ctx);
            }

            // OcclusionMap
            propName = new[]
            {
                "_OcclusionMap",
            }.FirstOrDefault(m.HasProperty);
            if (!string.IsNullOrEmpty(propName))
            {
                SetTexture(m, bm.OcclusionMap, propName, ctx);
            }

            // SmoothnessMap
            propName = new[]
            {
                "_SmoothnessMap",
            }.FirstOrDefault(m.HasProperty);
            if (!string.IsNullOrEmpty(propName))
            {
                SetTexture(m, bm.SmoothnessMap, propName, ctx);
            }

            // AlphaMap
            propName = new[]
            {
                "_AlphaMap"
            }.FirstOrDefault(m.HasProperty);
            if (!string.IsNullOrEmpty(propName))
            {
                SetTexture(m, bm.alphaMap, propName, ctx);
            }

            // Emission
            if (bm.EmissionColor != Color.black || bm.EmissionMap != null)
            {
                // Emission properties are touched only if there is a non-black emission colour or
                // an emission map. Otherwise the template's own emission settings stay as they
                // are.
                propName = new[]
                {
                    "_EmissionColor",
                }.FirstOrDefault(m.HasProperty);
                if (!string.IsNullOrEmpty(propName))
                {
                    m.SetColor(propName, bm.EmissionColor);
                }
                propName = new[]
                {
                    "_EmissionMap",
                }.FirstOrDefault(m.HasProperty);
                if (!string.IsNullOrEmpty(propName))
                {
                    SetTexture(m, bm.EmissionMap, propName, ctx);
                }

                propName = new[]
                {
                    "_EmissionIntensity",
                }.FirstOrDefault(m.HasProperty);
                if (!string.IsNullOrEmpty(propName))
                {
                    m.SetFloat(propName, bm.EmissionStrength);
                }

                propName = new[]
                {
                    "_ExposeureWeight",
                }.FirstOrDefault(m.HasProperty);
                if (!string.IsNullOrEmpty(propName))
                {
                    // When emission is applied, _ExposeureWeight is forced to 0 whenever the
                    // shader has it, regardless of the source data.
                    m.SetFloat(propName, 0f);
                }
            }

            // Metallic
            propName = new[]
            {
                "_MetallicValue"
            }.FirstOrDefault(m.HasProperty);
            if (!string.IsNullOrEmpty(propName))
            {
                m.SetFloat(propName, bm.MetallicStrength);
            }

            // Smoothness
            propName = new[]
            {
                "_SmoothnessValue"
            }.FirstOrDefault(m.HasProperty);
            if (!string.IsNullOrEmpty(propName))
            {
                m.SetFloat(propName, bm.SmoothnessStrength);
            }

            // Occlusion
            propName = new[]
            {
                "_OcclusionValue"
            }.FirstOrDefault(m.HasProperty);
            if (!string.IsNullOrEmpty(propName))
            {
                m.SetFloat(propName, bm.OcclusionStrength);
            }
        }


        private void SetZFightingVertexOffset(Material m,
            MaterialImporterContext ctx)
        {
            // Templates without _ZFightingVertexOffset get no offset at all.
            if (!m.HasProperty("_ZFightingVertexOffset"))
            {
                return;
            }
            // With resolveZFighting off, every material gets a zero offset. With it on, the id
            // drives each component into [0, 0.001) for non-negative ids. For example, id 1 gives
            // roughly (0.00056, 0.00056, 0.00036), and nearby ids land on different small offsets.
            int id = ctx.bridge.modelImportSettings.resolveZFighting ?
                ctx.materialInfo.MaterialId :
                0;
            Vector3 offset = new Vector3(
                id * 2.73356f % 0.001f,
                id * 3.23256f % 0.001f,
                id * 2.53236f % 0.001f);
            m.SetVector("_ZFightingVertexOffset", offset);
        }

        /// <summary>
        /// Does nothing when the map is null, the property name is null, or bridge.ReadTexture
        /// returns null. In those cases the template's texture and tiling stay untouched.
        /// </summary>
        private void SetTexture(Material m,
            BridgeTexture map,
            string propName,
            MaterialImporterContext ctx)
        {
            if (map == null)
            {
                return;
            }
            Texture2D tex = ctx.bridge.ReadTexture(map.FilePath);
            if (propName == null || tex == null)
            {
                return;
            }

            m.SetTexture(propName, tex);
            Vector4 scaleAndOffset = map.ScaleAndOffset;
            // The tiling property name is built by appending TillingAndOffset and then deleting
            // every "Map". For example, _AlbedoMap becomes _AlbedoTillingAndOffset, _NormalMap
            // becomes _NormalTillingAndOffset, and _MainTex becomes _MainTexTillingAndOffset. The
            // vector is written only if the shader has that property.
            string scaleOffsetPropName = new[] { $"{propName}TillingAndOffset".Replace("Map", "") }.FirstOrDefault(m.HasProperty);
            if (!string.IsNullOrEmpty(scaleOffsetPropName))
            {
                m.SetVector(scaleOffsetPropName, scaleAndOffset);
            }
        }
    }
}
