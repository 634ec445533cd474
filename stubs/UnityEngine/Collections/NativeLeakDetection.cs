// Stand-in for Unity.Collections.NativeLeakDetection: the leak-detection mode (the stand-in tracks no leaks).
namespace Unity.Collections
{
    public static class NativeLeakDetection
    {
        private static int s_NativeLeakDetectionMode = (int)NativeLeakDetectionMode.Enabled;

        public static NativeLeakDetectionMode Mode
        {
            get => (NativeLeakDetectionMode)s_NativeLeakDetectionMode;
            set => s_NativeLeakDetectionMode = (int)value;
        }
    }
}
