using UnityEngine;

namespace BrisaFen.ShaderX.Materials
{
    /// <summary>
    /// The settings of a lit material, kept in its shader properties (each setting is the float property "_" + its name).
    /// </summary>
    public class LitMaterial
    {
        public enum DoubleSidedNormals
        {
            None,
            Flip,
            Mirror
        }

        public enum SurfaceMapMethod
        {
            Off,
            MainTex,
            SurfaceMap
        }

        public Material Material { get; }

        public LitMaterial(Material material)
        {
            Material = material;
        }

        public bool AlphaTest { get => GetBool("_AlphaTest"); set => SetBool("_AlphaTest", value); }
        public float AlphaTestThreshold { get => Material.GetFloat("_AlphaTestThreshold"); set => Material.SetFloat("_AlphaTestThreshold", value); }
        public bool DoubleSided { get => GetBool("_DoubleSided"); set => SetBool("_DoubleSided", value); }
        public DoubleSidedNormals DoubleSidedNormalMode { get => (DoubleSidedNormals)Material.GetInt("_DoubleSidedNormalMode"); set => Material.SetInt("_DoubleSidedNormalMode", (int)value); }
        public float Glossiness { get => Material.GetFloat("_Glossiness"); set => Material.SetFloat("_Glossiness", value); }
        public bool SpecularHighlights { get => GetBool("_SpecularHighlights"); set => SetBool("_SpecularHighlights", value); }
        public SurfaceMapMethod SurfaceMap { get => (SurfaceMapMethod)Material.GetInt("_SurfaceMap"); set => Material.SetInt("_SurfaceMap", (int)value); }

        /// <summary>Sets the keywords and render queue that the settings call for.</summary>
        public virtual void Validate(bool force)
        {
            SetKeyword("_ALPHATEST_ON", AlphaTest);
            SetKeyword("_DOUBLE_SIDED_ON", DoubleSided);
            if (AlphaTest) Material.renderQueue = 2450;
        }

        protected bool GetBool(string name) => Material.GetFloat(name) > 0;

        protected void SetBool(string name, bool value) => Material.SetFloat(name, value ? 1 : 0);

        protected void SetKeyword(string keyword, bool enabled)
        {
            if (enabled) Material.EnableKeyword(keyword);
            else Material.DisableKeyword(keyword);
        }
    }
}
