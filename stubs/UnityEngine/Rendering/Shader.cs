// Stand-in for UnityEngine.Shader: shaders are named handles (no GPU here); property names map to ids; global values
// are kept. The built-in Standard and Unlit shaders declare their properties (with defaults); other shaders declare none.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly List<string> s_Names = new List<string>();
        internal static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();

        private static readonly Dictionary<string, object> s_Standard = new Dictionary<string, object>
        {
            { "_Color", Color.white }, { "_MainTex", null }, { "_Cutoff", 0.5f }, { "_Glossiness", 0.5f }, { "_Metallic", 0f },
            { "_MetallicGlossMap", null }, { "_BumpScale", 1f }, { "_BumpMap", null }, { "_OcclusionStrength", 1f },
            { "_OcclusionMap", null }, { "_EmissionColor", Color.black }, { "_EmissionMap", null }
        };

        private static readonly Dictionary<string, Dictionary<string, object>> s_BuiltIn = new Dictionary<string, Dictionary<string, object>>
        {
            { "Standard", s_Standard },
            { "Unlit/Color", new Dictionary<string, object> { { "_Color", Color.white } } },
            { "Unlit/Texture", new Dictionary<string, object> { { "_MainTex", null } } }
        };

        private Shader(string shaderName) { name = shaderName; }

        /// <summary>The properties the shader declares, with their default values.</summary>
        internal IEnumerable<KeyValuePair<string, object>> Properties =>
            s_BuiltIn.TryGetValue(name, out var properties) ? properties : new Dictionary<string, object>();

        public bool isSupported => true;
        public int renderQueue { get; set; } = 2000;

        public static Shader Find(string name)
        {
            lock (s_Shaders)
            {
                if (!s_Shaders.TryGetValue(name, out var shader)) s_Shaders[name] = shader = new Shader(name);
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out var id))
                {
                    id = s_Names.Count;
                    s_Names.Add(name);
                    s_Ids[name] = id;
                }
                return id;
            }
        }

        internal static string IdToName(int id) { lock (s_Ids) return s_Names[id]; }

        public static void SetGlobalTexture(string name, Texture value) => s_Globals[PropertyToID(name)] = value;
        public static void SetGlobalTexture(int nameID, Texture value) => s_Globals[nameID] = value;
        public static void SetGlobalInt(string name, int value) => s_Globals[PropertyToID(name)] = value;
        public static void SetGlobalInt(int nameID, int value) => s_Globals[nameID] = value;
        public static void SetGlobalFloat(string name, float value) => s_Globals[PropertyToID(name)] = value;
        public static void SetGlobalFloat(int nameID, float value) => s_Globals[nameID] = value;
        public static void SetGlobalColor(string name, Color value) => s_Globals[PropertyToID(name)] = value;
        public static void SetGlobalVector(string name, Vector4 value) => s_Globals[PropertyToID(name)] = value;
        public static void SetGlobalVectorArray(string name, Vector4[] values) => s_Globals[PropertyToID(name)] = (Vector4[])values.Clone();
        public static Texture GetGlobalTexture(string name) => s_Globals.TryGetValue(PropertyToID(name), out var v) ? v as Texture : null;
        public static int GetGlobalInt(string name) => s_Globals.TryGetValue(PropertyToID(name), out var v) && v is int i ? i : 0;
        public static float GetGlobalFloat(string name) => s_Globals.TryGetValue(PropertyToID(name), out var v) && v is float f ? f : 0f;
        public static void EnableKeyword(string keyword) => s_Globals[PropertyToID("keyword:" + keyword)] = true;
        public static void DisableKeyword(string keyword) => s_Globals.Remove(PropertyToID("keyword:" + keyword));
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => s_Globals[PropertyToID(name)] = value;
    }
}
