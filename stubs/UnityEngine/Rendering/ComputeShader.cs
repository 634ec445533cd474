// Stand-in for UnityEngine.ComputeShader: kernels by name and their bound buffers and parameters; Dispatch counts the
// dispatches (no GPU runs them in the stand-in).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ComputeShader : Object
    {
        private readonly List<string> m_Kernels = new List<string>();
        private readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();

        public int dispatchCount { get; private set; }

        public int FindKernel(string name)
        {
            if (!m_Kernels.Contains(name)) m_Kernels.Add(name);
            return m_Kernels.IndexOf(name);
        }

        public void SetBuffer(int kernelIndex, int nameID, ComputeBuffer buffer) => m_Values[nameID] = buffer;
        public void SetInt(int nameID, int value) => m_Values[nameID] = value;
        public void SetFloat(int nameID, float value) => m_Values[nameID] = value;
        public void SetVector(int nameID, Vector4 value) => m_Values[nameID] = value;

        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) => dispatchCount++;
    }
}
