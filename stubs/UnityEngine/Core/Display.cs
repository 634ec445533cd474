// Stand-in for UnityEngine.Display: the player has one display, the size of its screen, unless the player (a part on a
// machine with several monitors, such as a CAVE) sets one display per monitor with SetDisplays.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Display
    {
        private int? m_Width, m_Height;

        public static Display[] displays { get; private set; } = { new Display() };
        public static Display main => displays[0];
        public bool active { get; private set; } = true;
        public int renderingWidth => m_Width ?? Screen.width;
        public int renderingHeight => m_Height ?? Screen.height;
        /// <summary>
        /// Equals the rendering size here; Unity gives the native resolution.
        /// </summary>
        public int systemWidth => renderingWidth;
        public int systemHeight => renderingHeight;
        public void Activate() => active = true;

        /// <summary>One display per monitor, each of the size given; the first is active, the others until Activate.</summary>
        public static void SetDisplays(IEnumerable<(int width, int height)> sizes) =>
            displays = sizes.Select((s, i) => new Display { m_Width = s.width, m_Height = s.height, active = i == 0 }).ToArray();
    }
}
