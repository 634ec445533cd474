// Stand-in for UnityEngine.Rendering.CommandBuffer: records compute commands; Graphics.ExecuteCommandBuffer runs them
// in order on their compute shaders.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class CommandBuffer : IDisposable
    {
        private readonly List<Action> m_Commands = new List<Action>();

        public string name { get; set; }
        public int sizeInBytes => m_Commands.Count;

        public void Clear() => m_Commands.Clear();

        public void SetComputeIntParam(ComputeShader computeShader, int nameID, int val) => m_Commands.Add(() => computeShader.SetInt(nameID, val));
        public void SetComputeFloatParam(ComputeShader computeShader, int nameID, float val) => m_Commands.Add(() => computeShader.SetFloat(nameID, val));
        public void SetComputeVectorParam(ComputeShader computeShader, int nameID, Vector4 val) => m_Commands.Add(() => computeShader.SetVector(nameID, val));
        public void SetComputeBufferParam(ComputeShader computeShader, int kernelIndex, int nameID, ComputeBuffer buffer) => m_Commands.Add(() => computeShader.SetBuffer(kernelIndex, nameID, buffer));
        public void DispatchCompute(ComputeShader computeShader, int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) =>
            m_Commands.Add(() => computeShader.Dispatch(kernelIndex, threadGroupsX, threadGroupsY, threadGroupsZ));

        internal void Execute()
        {
            foreach (var command in m_Commands) command();
        }

        public void Release() => m_Commands.Clear();

        public void Dispose() => Release();

        // For the Unity app (005): global shader state set when the buffer runs.
        public void EnableShaderKeyword(string keyword) => m_Commands.Add(() => Shader.EnableKeyword(keyword));
        public void DisableShaderKeyword(string keyword) => m_Commands.Add(() => Shader.DisableKeyword(keyword));
        public void SetGlobalFloat(string name, float value) => m_Commands.Add(() => Shader.SetGlobalFloat(name, value));
        public void SetGlobalVector(string name, Vector4 value) => m_Commands.Add(() => Shader.SetGlobalVector(name, value));
    }
}
