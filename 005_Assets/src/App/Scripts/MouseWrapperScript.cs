using UnityEngine;

namespace WelmeTor.UnityApp
{
    // On a CAVE spread over several screens side by side, keeps the mouse on the screens in use: the number of
    // screens and half a screen's width in pixels.
    public class MouseWrapperScript : MonoBehaviour
    {
        public int ScreenCount { get; private set; }
        public int HalfScreenWidth { get; private set; }

        public void Setup(int screenCount, int halfScreenWidth)
        {
            ScreenCount = screenCount;
            HalfScreenWidth = halfScreenWidth;
            enabled = true;
        }
    }
}
