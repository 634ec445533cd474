/*
 * Data shapes for SVF material JSON: a top-level map of material groups, each holding named
 * materials and user asset names. A material carries categories, keywords, a transparency flag,
 * named texture connections and a properties block.
 */
using System.Collections.Generic;
using WelmeTor.Common.IMF;

namespace WelmeTor.Common.Hub.BIM360.SvfInternal
{
    public class SvfMaterials
    {
        public Dictionary<string, SvfMaterialGroup> Materials;
    }

    public class SvfMaterialGroup
    {
        public Dictionary<string, SvfMaterial> Materials;
        public string[] UserAssets;
    }

    /// <summary>
    /// Properties are grouped by value kind, each dictionary keyed by property name; scalars carry
    /// a unit string beside their values, and colors may list connections alongside the Color
    /// values.
    /// </summary>
    public class SvfMaterialProperties
    {
        public class PropertiesStringValues
        {
            public string[] Values;
        }

        public class PropertiesScalarValues
        {
            public string Units;
            public float[] Values;
        }

        public class PropertiesColorValues
        {
            public string[] Connections;
            public Color[] Values;
        }

        public Dictionary<string, bool> Booleans;
        public Dictionary<string, PropertiesColorValues> Colors;
        public Dictionary<string, int> Integers;
        public Dictionary<string, PropertiesScalarValues> Scalars;
        public Dictionary<string, PropertiesStringValues> Strings;
        public Dictionary<string, PropertiesStringValues> URIs;
    }

    public class SvfMaterial
    {
        public class MaterialTexture
        {
            public string[] Connections;
        }

        public string[] Categories;
        public string Definition;
        public string[] Keywords;
        public SvfMaterialProperties Properties;
        public string ProteinType;
        public string Tag;
        public Dictionary<string, MaterialTexture> Textures;
        public bool Transparent;
    }
}
