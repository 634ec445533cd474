// Stand-in for UnityEngine.Material: a shader and the values set on its properties and keywords.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        private Dictionary<int, object> m_Values = new Dictionary<int, object>();
        private HashSet<string> m_Keywords = new HashSet<string>();
        private Dictionary<string, string> m_Tags = new Dictionary<string, string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = string.Empty;
            foreach (var property in shader.Properties) m_Values[Shader.PropertyToID(property.Key)] = property.Value;
        }

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public bool enableInstancing { get; set; }
        public bool doubleSidedGI { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }
        public string[] shaderKeywords { get => m_Keywords.ToArray(); set => m_Keywords = new HashSet<string>(value ?? new string[0]); }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }

        private T Get<T>(int id, T fallback) => m_Values.TryGetValue(id, out var v) && v is T t ? t : fallback;

        public bool HasProperty(string name) => m_Values.ContainsKey(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => m_Values.ContainsKey(nameID);

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Values[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Get(nameID, Color.white);

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_Values[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => m_Values.TryGetValue(nameID, out var v) ? v is int i ? i : v is float f ? f : 0f : 0f;

        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => (int)GetFloat(nameID);

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => m_Values[nameID] = value;
        public void SetVectorArray(string name, Vector4[] values) => m_Values[Shader.PropertyToID(name)] = (Vector4[])values.Clone();
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public void SetMatrix(string name, Matrix4x4 value) => m_Values[Shader.PropertyToID(name)] = value;
        public void SetMatrix(int nameID, Matrix4x4 value) => m_Values[nameID] = value;
        public Matrix4x4 GetMatrix(string name) => m_Values.TryGetValue(Shader.PropertyToID(name), out var v) && v is Matrix4x4 m ? m : Matrix4x4.identity;

        /// <summary>A stand-in shader has one pass; SetPass makes this material the one the next immediate draw (Graphics.DrawMeshNow) uses,
        /// with the values it holds at SetPass (s_ActivePassValues, a copy): values set after it reach only the next SetPass.</summary>
        public int passCount => 1;
        internal static Material s_ActivePass, s_ActivePassValues;
        public bool SetPass(int pass)
        {
            if (pass < 0 || pass >= passCount) return false;
            s_ActivePass = this;
            s_ActivePassValues = new Material(this);
            return true;
        }

        public Vector4 GetVector(int nameID) => m_Values.TryGetValue(nameID, out var v) ? v is Color c ? (Vector4)c : v is Vector4 x ? x : Vector4.zero : Vector4.zero;

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => m_Values[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => Get<Texture>(nameID, null);

        public void SetTextureScale(string name, Vector2 value) => m_Values[Shader.PropertyToID(name + "_ST.scale")] = value;
        public void SetTextureScale(int nameID, Vector2 value) => SetTextureScale(Shader.IdToName(nameID), value);
        public void SetTextureOffset(int nameID, Vector2 value) => SetTextureOffset(Shader.IdToName(nameID), value);
        public Vector2 GetTextureScale(string name) => Get(Shader.PropertyToID(name + "_ST.scale"), Vector2.one);
        public void SetTextureOffset(string name, Vector2 value) => m_Values[Shader.PropertyToID(name + "_ST.offset")] = value;
        public Vector2 GetTextureOffset(string name) => Get(Shader.PropertyToID(name + "_ST.offset"), Vector2.zero);

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);

        public void SetOverrideTag(string tag, string val) => m_Tags[tag] = val;
        public string GetTag(string tag, bool searchFallbacks, string defaultValue = "") => m_Tags.TryGetValue(tag, out var v) ? v : defaultValue;
        public void SetShaderPassEnabled(string passName, bool enabled) { }

        /// <summary>The names of the properties that have a value (the stand-in's view of the shader's property list).</summary>
        public string[] GetTexturePropertyNames() => m_Values.Where(v => v.Value is Texture).Select(v => Shader.IdToName(v.Key)).ToArray();
        public IEnumerable<string> PropertyNames => m_Values.Keys.Select(Shader.IdToName);

        public void CopyPropertiesFromMaterial(Material mat)
        {
            shader = mat.shader;
            renderQueue = mat.renderQueue;
            m_Values = new Dictionary<int, object>(mat.m_Values);
            m_Keywords = new HashSet<string>(mat.m_Keywords);
            m_Tags = new Dictionary<string, string>(mat.m_Tags);
        }

        internal override Object CloneObject()
        {
            var copy = (Material)base.CloneObject();
            copy.CopyPropertiesFromMaterial(this);
            return copy;
        }
    }
}
