namespace WelmeTor.UnityApp
{
    // The session's rendering modes, by the "Session/RenderingMode" value.
    public enum ERenderingMode
    {
        Normal = 0,
        Sketch = 1,
        WireFrame = 2,
        Xray = 3,
        HighQuality = 4
    }
}
