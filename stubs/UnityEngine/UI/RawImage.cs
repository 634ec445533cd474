// Stand-in for UnityEngine.UI.RawImage (uGUI).
namespace UnityEngine.UI
{
    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }
}
