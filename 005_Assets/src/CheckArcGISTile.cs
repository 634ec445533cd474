/*
 * When TileManager reports a tile ready, reads two pixels near opposite corners of its texture and
 * marks the tile as an error if both are the flat grey.
 */
using UnityEngine;

#pragma warning disable 1591

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/CheckArcGISTile")]
    public class CheckArcGISTile : MonoBehaviour
    {
        private Color emptyColor = new Color32(204, 204, 204, 255);

        private void OnTileReady(MapTile tile)
        {
            Debug.Log(tile);

            Texture2D texture2D = tile.MainTexture;
            Color pixel1 = texture2D.GetPixel(1, 1);
            Color pixel2 = texture2D.GetPixel(254, 254);

            // If either sampled pixel differs from the grey, the tile keeps its current state.
            if (pixel1 != emptyColor || pixel2 != emptyColor)
            {
                return;
            }

            tile.State = LoadState2.error;
        }

        private void Start()
        {
            TileManager.TileReady += OnTileReady;
        }
    }
}
#pragma warning restore 1591
