// Stand-in for UnityEngine.RenderTexture: a texture cameras render into. Nothing is drawn; Create gives it a
// graphics handle (GetNativeTexturePtr), as the graphics API would name a texture.
using System;
using System.Threading;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        private static int s_NextHandle;
        private IntPtr m_Handle = IntPtr.Zero;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }

        public bool IsCreated() => m_Handle != IntPtr.Zero;

        public bool Create()
        {
            if (!IsCreated()) m_Handle = new IntPtr(Interlocked.Increment(ref s_NextHandle));
            return true;
        }

        public void Release() => m_Handle = IntPtr.Zero;

        public void SetGlobalShaderProperty(string propertyName) => Shader.SetGlobalTexture(propertyName, this);

        /// <summary>The graphics API's handle; creates the texture first if it isn't yet, as the engine does.</summary>
        public IntPtr GetNativeTexturePtr()
        {
            Create();
            return m_Handle;
        }

        // For the Unity app (005): format, dimension, mipmaps, buffers and the pool of temporary textures.
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
        public RenderTextureFormat format { get; set; } = RenderTextureFormat.Default;
        public Rendering.TextureDimension dimension { get; set; } = Rendering.TextureDimension.Tex2D;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public int antiAliasing { get; set; } = 1;
        public RenderBuffer colorBuffer => new RenderBuffer { m_Texture = this };
        public RenderBuffer depthBuffer => new RenderBuffer { m_Texture = this };
        public void GenerateMips() { }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
            => new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();
    }
}
