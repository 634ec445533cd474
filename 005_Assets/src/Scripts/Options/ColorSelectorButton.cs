using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.UI
{
    // A settings button that shows one of the users' colours.
    public class ColorSelectorButton : MonoBehaviour
    {
        public Image ColorImage;

        public void SetUpColor(UserColor color)
        {
            var image = ColorImage != null ? ColorImage : GetComponentInChildren<Image>();
            if (image != null && (int)color < User.COLOR_CODE.Count) image.color = User.COLOR_CODE[(int)color];
        }
    }
}
