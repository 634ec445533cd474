namespace WelmeTor.UnityApp
{
    // What has captured a pointer button: nothing, the UI, navigation or a tool.
    public enum CaptureType
    {
        None,
        UI,
        Nav,
        Tool
    }
}
