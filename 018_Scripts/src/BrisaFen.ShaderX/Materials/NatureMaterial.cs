using UnityEngine;

namespace BrisaFen.ShaderX.Materials
{
    /// <summary>
    /// The settings of a nature shader's material (grass, plants): lighting, wind, translucency, over the lit ones.
    /// </summary>
    public class NatureMaterial : LitMaterial
    {
        public enum LightingQuality
        {
            Off,
            Simple,
            Full
        }

        public enum WindMode
        {
            Off,
            Global
        }

        public enum BlendMode
        {
            Off,
            Multiply,
            Overlay
        }

        public NatureMaterial(Material material) : base(material)
        {
        }

        public LightingQuality Lighting { get => (LightingQuality)Material.GetInt("_Lighting"); set => Material.SetInt("_Lighting", (int)value); }
        public bool NatureRendererControlsDistance { get => GetBool("_NatureRendererDistanceControl"); set => SetBool("_NatureRendererDistanceControl", value); }
        public bool Overlay { get => GetBool("_Overlay"); set => SetBool("_Overlay", value); }
        public float RecalculateWindNormals { get => Material.GetFloat("_RecalculateWindNormals"); set => Material.SetFloat("_RecalculateWindNormals", value); }
        public bool Translucency { get => GetBool("_Translucency"); set => SetBool("_Translucency", value); }
        public float TranslucencyStrength { get => Material.GetFloat("_TranslucencyStrength"); set => Material.SetFloat("_TranslucencyStrength", value); }
        public float TranslucencyAmbient { get => Material.GetFloat("_TranslucencyAmbient"); set => Material.SetFloat("_TranslucencyAmbient", value); }
        public BlendMode TranslucencyBlendMode { get => (BlendMode)Material.GetInt("_TranslucencyBlendMode"); set => Material.SetInt("_TranslucencyBlendMode", (int)value); }
        public float VertexNormalStrength { get => Material.GetFloat("_VertexNormalStrength"); set => Material.SetFloat("_VertexNormalStrength", value); }
        public WindMode Wind { get => (WindMode)Material.GetInt("_Wind"); set => Material.SetInt("_Wind", (int)value); }

        public override void Validate(bool force)
        {
            base.Validate(force);
            SetKeyword("_TRANSLUCENCY_ON", Translucency);
            SetKeyword("_WIND_ON", Wind != WindMode.Off);
        }
    }
}
