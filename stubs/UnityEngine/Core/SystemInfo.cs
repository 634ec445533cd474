// Stand-in for UnityEngine.SystemInfo: this machine's facts; no graphics device in the stand-in.
using System;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
        public static string deviceUniqueIdentifier => Environment.MachineName;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static int systemMemorySize
        {
            get
            {
                // MemTotal from /proc/meminfo (kB), in MB.
                foreach (var line in System.IO.File.Exists("/proc/meminfo") ? System.IO.File.ReadAllLines("/proc/meminfo") : new string[0])
                {
                    if (line.StartsWith("MemTotal:")) return (int)(long.Parse(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) / 1024);
                }
                return 0;
            }
        }
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVersion => "NULL 1.0";
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 50;
        public static bool supportsRayTracing => false;
        public static UnityEngine.Rendering.GraphicsDeviceType graphicsDeviceType => UnityEngine.Rendering.GraphicsDeviceType.Null;
        public static string graphicsDeviceVendor => "Null";
        public static int graphicsDeviceVendorID => 0;
        public static bool graphicsMultiThreaded => false;
        public static bool supportsComputeShaders => false;
        public static bool supportsInstancing => true;
    }
}
