// Stand-in for UnityEngine.GL: the immediate-mode state (matrix stack, viewport, last clear); nothing is drawn.
// IssuePluginEvent calls the native plug-in's render-event callback with the event id, as the render thread would.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class GL
    {
        private delegate void RenderEventCallback(int eventId);

        private static readonly Stack<Matrix4x4> s_Stack = new Stack<Matrix4x4>();

        /// <summary>The current projection: set by LoadOrtho (0..1) and LoadPixelMatrix (screen pixels).</summary>
        public static Matrix4x4 projection { get; private set; } = Matrix4x4.identity;
        public static Rect viewport { get; private set; }
        public static Color clearColor { get; private set; }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            if (clearColor) GL.clearColor = backgroundColor;
        }

        public static void PushMatrix() => s_Stack.Push(projection);

        public static void PopMatrix()
        {
            if (s_Stack.Count == 0) Debug.LogError("Matrix stack empty");
            else projection = s_Stack.Pop();
        }

        public static void LoadOrtho() => projection = Ortho(1f, 1f);

        public static void LoadPixelMatrix() => projection = Ortho(Screen.width, Screen.height);

        public static void Viewport(Rect pixelRect) => viewport = pixelRect;

        public static void Flush() { }

        public static void IssuePluginEvent(IntPtr callback, int eventID)
        {
            if (callback == IntPtr.Zero) return;
            Marshal.GetDelegateForFunctionPointer<RenderEventCallback>(callback)(eventID);
        }

        // Maps x in 0..width and y in 0..height to -1..1, depth -1..1 left as it is.
        private static Matrix4x4 Ortho(float width, float height) =>
            new Matrix4x4 { m00 = 2f / width, m03 = -1f, m11 = 2f / height, m13 = -1f, m22 = 1f, m33 = 1f };

        // Immediate-mode drawing (counted; nothing is drawn).
        public const int QUADS = 7;
        public static int verticesDrawn { get; private set; }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void TexCoord2(float x, float y) { }
        public static void MultiTexCoord2(int unit, float x, float y) { }
        public static void Vertex3(float x, float y, float z) => verticesDrawn++;
    }
}
