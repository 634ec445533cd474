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

        /// <summary>The colour the texture holds (nothing draws into it here).</summary>
        public Color clearColor { get; set; } = Color.black;

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);

        public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();

        public int depth { get; set; }

        public bool IsCreated() => m_Handle != IntPtr.Zero;

        public bool Create()
        {
            if (!IsCreated()) m_Handle = new IntPtr(Interlocked.Increment(ref s_NextHandle));
            return true;
        }

        public void Release() => m_Handle = IntPtr.Zero;

        /// <summary>The graphics API's handle; creates the texture first if it isn't yet, as the engine does.</summary>
        public IntPtr GetNativeTexturePtr()
        {
            Create();
            return m_Handle;
        }
    }
}
