// Stand-in for the MiddleVR native library's state (the SDK's kernel is native code that is not present here): one
// in-memory kernel per process with its frame counter, the objects and properties its drivers publish, the display
// manager's cameras and viewports, the cluster role and the queued cluster commands. What a MiddleVR
// configuration file would declare, the program (or a test) adds through AddObject, AddCamera, AddViewport, AddRenderTexture.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace MiddleVR
{
    public static class VRStandIn
    {
        private static GCHandle kernelHandle;
        private static readonly Dictionary<string, vrObject> objects = new Dictionary<string, vrObject>();
        private static readonly List<vrCamera> cameras = new List<vrCamera>();
        private static readonly List<vrViewport> viewports = new List<vrViewport>();
        private static readonly List<KeyValuePair<vrCommand, vrValue>> pendingCommands = new List<KeyValuePair<vrCommand, vrValue>>();
        private static readonly object kernelState = new object();

        /// <summary>Messages up to this level are written to the console (MiddleVR's default log level is 2).</summary>
        public static int LogLevel { get; set; } = 2;

        /// <summary>True when this node is a cluster client (set by the program; a lone node is the server).</summary>
        public static bool IsClient { get; set; }

        public static VRGraphicsRenderer GraphicsRenderer { get; set; } = VRGraphicsRenderer.VRDM_GRAPHICS_RENDERER_OPENGL;

        public static uint Frame { get; private set; }

        internal static IntPtr KernelPointer => kernelHandle.IsAllocated ? GCHandle.ToIntPtr(kernelHandle) : IntPtr.Zero;

        internal static IntPtr Initialize()
        {
            if (!kernelHandle.IsAllocated) kernelHandle = GCHandle.Alloc(kernelState);
            return KernelPointer;
        }

        internal static void Destroy()
        {
            if (kernelHandle.IsAllocated) kernelHandle.Free();
            objects.Clear();
            cameras.Clear();
            viewports.Clear();
            pendingCommands.Clear();
            Frame = 0;
        }

        internal static void Log(int level, string message)
        {
            if (level <= LogLevel) UnityEngine.Debug.Log(message);
        }

        /// <summary>The kernel's frame: runs the cluster commands queued since the last one, on this node.</summary>
        internal static void Update()
        {
            Frame++;
            var commands = pendingCommands.ToList();
            pendingCommands.Clear();
            foreach (var command in commands) command.Key.Execute(command.Value);
        }

        internal static void QueueCommand(vrCommand command, vrValue value) => pendingCommands.Add(new KeyValuePair<vrCommand, vrValue>(command, value));

        internal static void RemoveCommand(vrCommand command) => pendingCommands.RemoveAll(c => c.Key == command);

        public static vrObject AddObject(string name) => objects[name] = new vrObject(name);

        internal static vrObject GetObject(string name) => objects.TryGetValue(name, out var o) ? o : null;

        public static vrCamera AddCamera(string name)
        {
            var camera = new vrCamera(name, (uint)cameras.Count);
            cameras.Add(camera);
            return camera;
        }

        internal static IList<vrCamera> Cameras => cameras;

        public static vrViewport AddViewport(string name, vrCamera camera, int left, int top, int width, int height)
        {
            var viewport = new vrViewport(name, camera, left, top, width, height);
            viewports.Add(viewport);
            return viewport;
        }

        internal static IList<vrViewport> Viewports => viewports;

        public static vrRenderTexture AddRenderTexture() => new vrRenderTexture();

        /// <summary>A pointer standing for a managed value handed to the (absent) native side.</summary>
        internal static IntPtr Pointer(object value) => value == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(value, GCHandleType.Weak));

        internal static T FromPointer<T>(IntPtr pointer) where T : class => pointer == IntPtr.Zero ? null : GCHandle.FromIntPtr(pointer).Target as T;
    }
}
