using UnityEngine.UI;

namespace WelmeTor.UnityApp.UI
{
    // The raycaster that XRUIManager puts on world-space canvases so the XR pointer can hit their graphics.
    public class XRGraphicRaycaster : GraphicRaycaster
    {
    }
}
