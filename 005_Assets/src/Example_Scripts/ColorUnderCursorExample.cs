/*
 * On each map click, finds the tile under the cursor at the current zoom, falls back to the
 * nearest loaded ancestor tile, and logs the color at the clicked point, read from that tile's
 * texture or from its pixel array.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/ColorUnderCursorExample")]
    public class ColorUnderCursorExample : MonoBehaviour
    {
        private void Start() { OnlineMapsControlBase.instance.OnMapClick += OnMapClick; }
        private void OnMapClick()
        {
            double px, py;
            OnlineMapsControlBase.instance.GetCoords(out px, out py);
            double tlx, tly;
            OnlineMaps.instance.projection.CoordinatesToTile(px, py, OnlineMaps.instance.zoom, out tlx, out tly);

            int tx = (int)tlx;
            int ty = (int)tly;

            MapTile m = OnlineMaps.instance.tileManager.GetTile(OnlineMaps.instance.zoom, tx, ty);

            // Each step up to the parent halves the tile coordinates so they stay relative to the
            // coarser tile; for example, 10.5 becomes 5.25.
            while (m != null && m.State != LoadState2.loaded)
            {
                m = m.Parent;
                tlx /= 2;
                tly /= 2;
            }

            if (m == null)
            {
                Debug.Log("No loaded tiles under cursor");
                return;
            }

            // The fractional parts give the click's position inside the tile, from 0 to 1 on each
            // axis.
            double rtx = tlx - (int)tlx;
            double rty = tly - (int)tly;

            if (!OnlineMapsControlBase.instance.resultIsTexture)
            {
                // The vertical coordinate is flipped because texture coordinates run from the
                // bottom up.
                Debug.Log(m.MainTexture.GetPixelBilinear((float)rtx, 1 - (float)rty));
            }
            else
            {
                int pos = (int)((1 - rty + 0) * 256);
                Debug.Log((Color)(m as MapTile2).Pixels[(int)((pos + rtx) * 256)]);
            }
        }
    }
}
