// Stand-in for UnityEngine.Graphics: nothing is drawn; each draw call is recorded (Graphics.Draws, not an engine API)
// with what it would have drawn, for the player and the tests to see.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>A recorded draw call: an instanced draw's matrices, or an indirect draw's arguments buffer.</summary>
        public sealed class DrawCall
        {
            public Mesh Mesh;
            public int SubMeshIndex;
            public Material Material;
            /// <summary>An immediate draw's material values as its SetPass applied them.</summary>
            public Material PassValues;
            public Matrix4x4[] Matrices;
            public ComputeBuffer ArgsBuffer;
            public int ArgsOffset;
            public MaterialPropertyBlock Properties;
            public ShadowCastingMode ShadowCasting;
            public int Layer;
            public Camera Camera;
        }

        private static readonly List<DrawCall> s_Draws = new List<DrawCall>();

        /// <summary>The draw calls recorded since the last ClearDraws.</summary>
        public static List<DrawCall> Draws
        {
            get { lock (s_Draws) return new List<DrawCall>(s_Draws); }
        }

        public static void ClearDraws()
        {
            lock (s_Draws) s_Draws.Clear();
        }

        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties,
            ShadowCastingMode castShadows, bool receiveShadows, int layer, Camera camera, LightProbeUsage lightProbeUsage)
        {
            if (count > 1023 || count > matrices.Length) throw new System.ArgumentOutOfRangeException(nameof(count));
            var copy = new Matrix4x4[count];
            System.Array.Copy(matrices, copy, count);
            Record(new DrawCall { Mesh = mesh, SubMeshIndex = submeshIndex, Material = material, Matrices = copy, Properties = properties, ShadowCasting = castShadows, Layer = layer, Camera = camera });
        }

        public static void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, Bounds bounds, ComputeBuffer bufferWithArgs, int argsOffset,
            MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows, int layer, Camera camera, LightProbeUsage lightProbeUsage)
        {
            Record(new DrawCall { Mesh = mesh, SubMeshIndex = submeshIndex, Material = material, ArgsBuffer = bufferWithArgs, ArgsOffset = argsOffset, Properties = properties, ShadowCasting = castShadows, Layer = layer, Camera = camera });
        }

        public static void ExecuteCommandBuffer(CommandBuffer buffer) => buffer.Execute();

        /// <summary>Draws the mesh at once with the material pass set last (SetPass); recorded as a draw.</summary>
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex) =>
            s_Draws.Add(new DrawCall { Mesh = mesh, SubMeshIndex = materialIndex, Matrices = new[] { matrix } });

        /// <summary>Copies a texture into a render texture (null: the screen); nothing is drawn.</summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) { }

        /// <summary>Draws a texture on the screen in pixel coordinates; nothing is drawn.</summary>
        public static void DrawTexture(Rect screenRect, Texture texture, int leftBorder, int rightBorder, int topBorder, int bottomBorder) { }

        /// <summary>Draws a mesh at once with the material pass set last (Material.SetPass); recorded like the other draws.</summary>
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) => Record(new DrawCall { Mesh = mesh, Material = Material.s_ActivePass, PassValues = Material.s_ActivePassValues, Matrices = new[] { matrix } });

        private static void Record(DrawCall draw)
        {
            lock (s_Draws) s_Draws.Add(draw);
        }
        public static void BlitMultiTap(Texture source, RenderTexture dest, Material mat, params Vector2[] offsets) { }
    }
}
