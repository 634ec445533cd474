// Stand-in for UnityEngine.MaterialPropertyBlock: per-draw shader values by property id.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();

        public bool isEmpty => m_Values.Count == 0;

        public void Clear() => m_Values.Clear();

        public void SetFloat(string name, float value) => m_Values[Shader.PropertyToID(name)] = value;
        public void SetTexture(string name, Texture value) => m_Values[Shader.PropertyToID(name)] = value;
        public void SetVector(string name, Vector4 value) => m_Values[Shader.PropertyToID(name)] = value;
        public void SetBuffer(string name, ComputeBuffer value) => m_Values[Shader.PropertyToID(name)] = value;
        public void SetFloatArray(string name, float[] values) => m_Values[Shader.PropertyToID(name)] = (float[])values.Clone();
        public void SetVectorArray(string name, Vector4[] values) => m_Values[Shader.PropertyToID(name)] = (Vector4[])values.Clone();

        public void CopySHCoefficientArraysFrom(SphericalHarmonicsL2[] lightProbes) => m_Values[Shader.PropertyToID("unity_SHCoefficients")] = (SphericalHarmonicsL2[])lightProbes.Clone();
        public void CopyProbeOcclusionArrayFrom(Vector4[] occlusionProbes) => m_Values[Shader.PropertyToID("unity_ProbesOcclusion")] = (Vector4[])occlusionProbes.Clone();

        public bool HasProperty(string name) => m_Values.ContainsKey(Shader.PropertyToID(name));
        public float GetFloat(string name) => m_Values.TryGetValue(Shader.PropertyToID(name), out var v) && v is float f ? f : 0f;
        public Vector4 GetVector(string name) => m_Values.TryGetValue(Shader.PropertyToID(name), out var v) && v is Vector4 x ? x : Vector4.zero;
        public Vector4[] GetVectorArray(string name) => m_Values.TryGetValue(Shader.PropertyToID(name), out var v) ? v as Vector4[] : null;
    }
}
