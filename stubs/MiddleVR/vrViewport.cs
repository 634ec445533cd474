// Stand-in for MiddleVR's vrViewport (SWIG wrapper of a native viewport): the camera it shows and its place on the
// window, in pixels from the window's top left corner.
public class vrViewport
{
    private readonly string m_Name;
    private readonly vrCamera m_Camera;
    private readonly int m_Left, m_Top, m_Width, m_Height;

    internal vrViewport(string iName, vrCamera iCamera, int iLeft, int iTop, int iWidth, int iHeight)
    {
        m_Name = iName;
        m_Camera = iCamera;
        m_Left = iLeft;
        m_Top = iTop;
        m_Width = iWidth;
        m_Height = iHeight;
    }

    public string GetName() => m_Name;
    public vrCamera GetCamera() => m_Camera;
    public int GetLeft() => m_Left;
    public int GetTop() => m_Top;
    public int GetWidth() => m_Width;
    public int GetHeight() => m_Height;
}
